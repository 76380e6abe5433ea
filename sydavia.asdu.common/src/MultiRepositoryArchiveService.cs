/*
 * Implements IArchiveService by handing single-file pushes and pulls to injected repositories.
 * PushDirectory walks a local folder and sends each file through PushFile, which hashes the file
 * with IFileValidation and offers it to each push repository in turn. PullFile gives pull
 * repositories a predicate that compares a given hash with the local destination file's hash.
 * Exceptions from repositories are caught and logged, not rethrown, and neither method returns a
 * result to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MessageHubCommon;
using sydavia.asdu.common.Interfaces;
using sydavia.cloud.common;
using sydavia.cloud.common.Configurations;
using sydavia.cloud.common.Enum;
using Ninject;

namespace sydavia.asdu.common
{
    /// <summary>
    /// Tries repositories in ascending Priority and stops at the first that succeeds or skips the
    /// transfer as not needed; a failure or exception falls through to the next.
    /// </summary>
    public class MultiRepositoryArchiveService : IArchiveService
    {
        private readonly IFileValidation _validationTools;
        private readonly IEnumerable<IPushRepository> _pushRepositories;
        private readonly IEnumerable<IPullRepository> _pullRepositories;

        public MultiRepositoryArchiveService(
            IFileValidation validationTools,
            IEnumerable<IPushRepository> pushRepositories,
            IEnumerable<IPullRepository> pullRepositories
        )
        {

            _validationTools = validationTools;
            _pushRepositories = pushRepositories;
            _pullRepositories = pullRepositories;
        }

        [Inject]
        public Func<string, ILogger> LoggerFactory { get; set; }

        protected ILogger Log => LoggerFactory?.Invoke(GetType().Name);

        public void PushDirectory(string sourceDir, string destinationDir, bool recursive, Func<string, bool> allowCopy = null)
        {
            // A missing source folder is a silent no-op at every level of recursion.
            var dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists)
            {
                return;
            }

            var dirs = dir.GetDirectories();
            // Files at this level go first, then each subfolder is recursed with the same filter,
            // mirroring the relative layout. Example: pushing C:\d, which holds a.json and
            // sub\b.json, to AppData\P sends AppData\P\a.json and then AppData\P\sub\b.json.
            foreach (var file in dir.GetFiles())
            {
                string destinationFilePath = Path.Combine(destinationDir, file.Name);

                // A null filter allows every file; the filter receives the full local path.
                if (allowCopy == null || allowCopy(file.FullName))
                {
                    PushFile(file.FullName, destinationFilePath);
                }
            }

            if (!recursive)
            {
                return;
            }

            foreach (var subDir in dirs)
            {
                string destinationSubDir = Path.Combine(destinationDir, subDir.Name);
                PushDirectory(subDir.FullName, destinationSubDir, true, allowCopy);
            }
        }


        public void PushFile(string sourceFilePath, string destination)
        {
            // OrderBy is a stable sort, so repositories with equal Priority keep their enumeration
            // order.
            foreach (var repository in _pushRepositories.OrderBy(r => r.Priority))
            {
                var pushResult = RepositoryOperationResult.Error;

                try
                {
                    // A .part file, in any letter case, is never pushed. The check sits inside the
                    // loop, so the return happens on the first repository, and its finally still
                    // logs a result of Error.
                    if (Path.GetExtension(sourceFilePath)?.ToLower() == ".part")
                    {
                        return;
                    }

                    Log.Info($"Push file (\"{sourceFilePath}\" to: \"{destination}\") using: {repository.GetType().Name}");

                    // The hash is computed again for each repository tried.
                    pushResult = repository.Push(
						sourceFilePath,
						destination,
						_validationTools.ComputeHash(sourceFilePath),
                        (percent, message) =>
                        {
							// Progress percent is ignored; only the message is logged.
							Log.Info(message);
                        },
                        (message, exception) =>
                        {
							Log.Error($"{message} {exception}");
                        });

                    // A skipped push (the target already holds that hash) counts as final, so
                    // lower-priority repositories are not tried after it.
                    if (pushResult == RepositoryOperationResult.Success ||
                        pushResult == RepositoryOperationResult.Skipped)
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Push file (\"{sourceFilePath}\" to: \"{destination}\") error: {e}");
                }
                finally
                {
                    // Logs the result even after an exception, which then reads Error.
                    Log.Info($"Push file (\"{sourceFilePath}\" to: \"{destination}\") result: {pushResult}");
                }
            }
        }
        public void PullFile(string sourceName, string destinationFilePath)
        {
            // Without pull repositories or a validator it returns without logging anything.
            if (_pullRepositories == null || _validationTools == null)
            {
                return;
            }

            foreach (var repository in _pullRepositories.OrderBy(r => r.Priority))
            {
                try
                {
					Log.Info($"Pull file (\"{sourceName}\" to \"{destinationFilePath}\").");

                    // The cancellation callback always returns false, so a pull is never cancelled
                    // from here. The last callback answers true when the file at
                    // destinationFilePath hashes differently from the given hash.
                    var result = repository.Pull(sourceName, destinationFilePath, () => false,
                        (percent, status) =>
                        {
							Log.Info(status);
						},
                        (error, innerError) =>
                        {
							Log.Error($"{error} {innerError}");
						},
                        hash => _validationTools.ComputeHash(destinationFilePath) != hash);

                    // Logged only when Pull returns; an exception skips this line and is logged in
                    // the catch instead.
                    Log.Info($"Pull file (\"{sourceName}\" to \"{destinationFilePath}\") result: {result}");

                    // Success or Skipped ends the search. Any other result moves on to the next
                    // repository, and if none succeeds the method simply returns.
                    if (result == RepositoryOperationResult.Success || result == RepositoryOperationResult.Skipped)
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Pull file (\"{sourceName}\" to \"{destinationFilePath}\") error: {e}");
                }
            }
        }
    }

}
