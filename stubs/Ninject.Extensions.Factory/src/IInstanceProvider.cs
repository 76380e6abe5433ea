/*
 * Stand-in for Ninject.Extensions.Factory 3.2 (not served; its 3.3 build needs Ninject 3.3 and
 * Castle.Core). Ninject.Extensions.Conventions 3.2.0 declares a field of this type; Mono loads that
 * type whenever the conventions assembly's types are scanned, which ServiceClass's binding of the
 * agents in the exe folder does. Nothing calls a member of it.
 */
using System.Reflection;

[assembly: AssemblyVersion("3.2.0.0")]

namespace Ninject.Extensions.Factory
{
	public interface IInstanceProvider
	{
	}
}
