/*
 * Decides whether a product is installed by checking each registry entry of one registry
 * signature. IsInstalled walks the entries in order and stops at the first that fails.
 * CheckRegistryKeyIsValid joins the signature's root key with the entry's sub-key and opens the
 * hive in the signature's view. It then either tests that the key exists or passes the value read
 * to CheckRegistryValue, which compares it with the expected text by value kind.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

// ReSharper disable StringLiteralTypo

// ReSharper disable InconsistentNaming

namespace sydavia.asdu.installation.InstallationSignatureRunners
{
  using common.Interfaces;

  using common.Properties;

  using db.productmatrix.model;

  using Microsoft.Win32;

  public class RegistrySignatureRunner : IInstallationSignatureRunner
  {
    internal static class RegistryHiveConstants
    {
      public const string ClassesRoot = "HKEY_CLASSES_ROOT";
      public const string CurrentUser = "HKEY_CURRENT_USER";
      public const string LocalMachine = "HKEY_LOCAL_MACHINE";
      public const string Users = "HKEY_USERS";
      public const string CurrentConfig = "HKEY_CURRENT_CONFIG";
      public const string DynData = "HKEY_DYN_DATA";
      public const string PerformanceData = "HKEY_PERFORMANCE_DATA";
    }

    private readonly InstallationSignatureRegistry _signature;
    /// <summary>
    /// Default passed to Registry.GetValue so a missing value name can be told apart from a value
    /// that exists; a missing key gives null instead.
    /// </summary>
    private const string RegistryNameNotFound = "@@@NameNotFound";

    public RegistrySignatureRunner(InstallationSignatureRegistry signature)
    {
      this._signature = signature;
    }

    public bool IsInstalled()
    {
      try
      {
        // With no entries, All would return true, so the signature is rejected instead of reported
        // as installed.
        if (_signature.SubKeys.Count <= 0) throw new InstallationSignatureException($"{_signature.Name} {Resources.SignatureValidationDefaultErrorMessage} - {Resources.SignatureValidationNoRegistryKeysDefined}");
        return _signature.SubKeys.All(subkey => this.CheckRegistryKeyIsValid(subkey, this._signature));
      }
      catch (Exception ex)
      {
        // Signature exceptions pass through unchanged so they are not wrapped twice; other
        // failures, such as an unparsable number or an unknown hive, are wrapped with the
        // signature name.
        if (ex is InstallationSignatureException) throw;
        throw new InstallationSignatureException($"{_signature.Name} {Resources.SignatureValidationDefaultErrorMessage}", ex);
      }
    }

    private bool CheckRegistryKeyIsValid(InstallationSignatureRegistrySubKeyEntry subKey, InstallationSignatureRegistry signature)
    {
      var isInstalled = false;
      // Joined with a backslash on every system (Path.Combine would use "/" off Windows), so
      // "HKEY_LOCAL_MACHINE" and "SOFTWARE\\X" become "HKEY_LOCAL_MACHINE\\SOFTWARE\\X".
      var keyName = signature.RootKey.TrimEnd('\\') + "\\" + subKey.SubKey;

      if (!keyName.StartsWith("HKEY_"))
        throw new InstallationSignatureException($"{_signature.Name} {Resources.SignatureValidationDefaultErrorMessage} - {Resources.SignatureValidationInvalidRegistryEntry}: " + keyName);

      // Paths through WOW6432Node are first read by full path; this result is kept only when the
      // lookup below finds no value under a non-empty name.
      if (keyName.Contains("WOW6432Node"))
      {
        var actualRegistryValue = Registry.GetValue(keyName, subKey.Name, RegistryNameNotFound);

        if (actualRegistryValue != null && !actualRegistryValue.Equals(RegistryNameNotFound))
        {
          isInstalled = CheckRegistryValue(actualRegistryValue, subKey);
        }
      }
      // Splits at the first backslash only, so "HKEY_LOCAL_MACHINE\SOFTWARE\X" gives the hive name
      // and "SOFTWARE\X"; a second part always exists because a backslash was added above.
      var parts = keyName.Split(new[] {"\\"}, 2, StringSplitOptions.None);

      // Opening through the base key lets the signature's Mode pick the registry view instead of
      // the process default.
      using (var hive = RegistryKey.OpenBaseKey(GetHive(parts[0]), signature.Mode))
      {
        using (var regKey = hive.OpenSubKey(parts[1]))
        {
          if (string.IsNullOrEmpty(subKey.Name))
          {
            isInstalled = regKey != null;
            hive.Close();
            return isInstalled;
          }

          var actualRegistryValue = regKey?.GetValue(subKey.Name);

          if (actualRegistryValue != null)
          {
            isInstalled = CheckRegistryValue(actualRegistryValue, subKey);
          }
        }

        hive.Close();
        return isInstalled;
      }
    }

    private static RegistryHive GetHive(string rootKey)
    {
      // Upper-casing lets a root such as "hkey_users" still match.
      var key = rootKey.ToUpper();
      switch (key)
      {
        case RegistryHiveConstants.LocalMachine: return RegistryHive.LocalMachine;

        case RegistryHiveConstants.ClassesRoot: return RegistryHive.ClassesRoot;

        case RegistryHiveConstants.CurrentConfig: return RegistryHive.CurrentConfig;

        case RegistryHiveConstants.CurrentUser: return RegistryHive.CurrentUser;

        case RegistryHiveConstants.Users: return RegistryHive.Users;

        case RegistryHiveConstants.DynData: return RegistryHive.DynData;

        case RegistryHiveConstants.PerformanceData: return RegistryHive.PerformanceData;

        default: throw new NotSupportedException("Unknown Registry Hive: " + rootKey);
      }
    }

    private static bool CheckRegistryValue(object actualRegistryValue, InstallationSignatureRegistrySubKeyEntry comparisonKey)
    {
      if (string.IsNullOrEmpty(comparisonKey.Value)) return true;  // if no value is given in signature, just checking for key existence is sufficient

      switch (comparisonKey.Kind)
      {
        // BitConverter writes upper-case hex pairs joined by dashes, so bytes 1 and 171 become
        // "01,AB" after the replace.
        case RegistryValueKind.Binary: return comparisonKey.Value == BitConverter.ToString((byte[]) actualRegistryValue).Replace('-', ',');

        case RegistryValueKind.DWord:
          // An unsigned value above the signed maximum is read as the registry's signed DWORD.
          var dWordValue = uint.TryParse(comparisonKey.Value, out var unsignedDWord) ? unchecked((int) unsignedDWord) : int.Parse(comparisonKey.Value);
          return (int) actualRegistryValue == dWordValue;

        case RegistryValueKind.QWord:
          // As for DWORD: "18446744073709551615" parses as ulong and becomes -1, the signed form
          // the registry returns.
          var qWordValue = ulong.TryParse(comparisonKey.Value, out var unsignedQWord) ? unchecked((long) unsignedQWord) : long.Parse(comparisonKey.Value);
          return (long) actualRegistryValue == qWordValue;

        case RegistryValueKind.ExpandString:
          // GetValue returns expandable strings with variables already expanded by default, so the
          // expected text is expanded too.
          var expandedString = Environment.ExpandEnvironmentVariables(comparisonKey.Value);
          return expandedString == (string) actualRegistryValue;

        case RegistryValueKind.MultiString: return CompareMultiString(actualRegistryValue as string[], comparisonKey.Value);

        case RegistryValueKind.String:
          return (string) actualRegistryValue == comparisonKey.Value;

        case RegistryValueKind.Unknown:
          throw new NotSupportedException("Unknown Registry Value Kind");

        default: return false;
      }
    }

    /// <summary>
    /// Decodes the expected text as hex, four digits per UTF-16 unit, cuts it into strings at null
    /// units and compares them in order with the registry's array.
    /// </summary>
    private static bool CompareMultiString(System.Collections.Generic.IEnumerable<string> actualRegistryValue, string comparisonKeyValue)
    {
    // Removes continuations (backslash, line break, space), commas and spaces, so
    // "41,00,42,00,00,00,00,00" becomes "4100420000000000".
    var comparisonValue = comparisonKeyValue?.Replace("\\\r\n ", String.Empty).Replace(",", String.Empty).Replace(" ", String.Empty).TrimEnd('\r','\n','\r','\n');

      System.Collections.Generic.List<string> tokens = new System.Collections.Generic.List<string>();
      if (comparisonValue != null)
      {
        System.Collections.Generic.List<byte> utf16Bytes = new System.Collections.Generic.List<byte>();
        
        // Tracing "4100420000000000": 4100 and 4200 add the bytes of "AB"; at 4200 the next group
        // is zero, so "AB" becomes a token; at the first 0000 the next is also zero and the loop
        // ends with ["AB"].
        for (var i = 0; i < comparisonValue.Length; i += 4)
        {
          // Each group keeps its two bytes in text order; 0x4100 is stored as 41 then 00, which
          // Encoding.Unicode reads as 'A'.
          var character = System.Convert.ToInt16(comparisonValue.Substring(i, 4), 16);
          var nextCharacter = System.Convert.ToInt16(comparisonValue.Substring(i + 4, 4), 16);
          
          if (character != 0)
          {
            utf16Bytes.Add((byte)(character >> 8));
            utf16Bytes.Add((byte)(character & 0xff));
          }

          // a non-null utf16 char followed by a null char -> end of utf16 token -> add to tokens and reset the byte list
          if (character != 0&&nextCharacter == 0)
          {
            tokens.Add(Encoding.Unicode.GetString(utf16Bytes.ToArray()));
            utf16Bytes.Clear();
          }
          
          //full empty utf16 char: 0000 0000 -> end of array
          if (character == 0 && nextCharacter == 0) break;
        }
      }
      
      // Compares the stringArray with the collection returned by the registry
      return System.Linq.Enumerable.SequenceEqual(actualRegistryValue, tokens);
    }
  }
}
