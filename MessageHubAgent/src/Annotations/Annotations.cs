/*
 * Declares attributes and flag enums that only carry metadata and run no logic. Each attribute
 * class stores its constructor arguments in properties with private setters, so the values are
 * fixed once the attribute is built. Each AttributeUsage limits where the attribute may be applied
 * and whether it may be repeated. The enums give named bit values that can be combined with
 * bitwise OR.
 */
using System;

namespace MessageHubAgent.Annotations
{
	/// <summary>
	/// AllowMultiple lets one class carry several instances, one for each tag name and control type
	/// pair.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class AspChildControlTypeAttribute : Attribute
	{
		/// <summary>
		/// Both arguments are stored as given. The NotNull marks state an expectation, but nothing
		/// here checks for null.
		/// </summary>
		public AspChildControlTypeAttribute([NotNull] string tagName, [NotNull] Type controlType)
		{
			TagName = tagName;
			ControlType = controlType;
		}

		[NotNull]
		public string TagName { get; private set; }

		[NotNull]
		public Type ControlType { get; private set; }
	}

	/// <summary>
	/// This attribute has no members, so putting it on a method or property is the whole signal.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public sealed class AspDataFieldAttribute : Attribute
	{}

	/// <summary>
	/// The explicit empty constructor behaves the same as the default one.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public sealed class AspDataFieldsAttribute : Attribute
	{
		public AspDataFieldsAttribute() {}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class AspMethodPropertyAttribute : Attribute
	{}

	/// <summary>
	/// The attribute is repeatable, so a class can list one instance for each required attribute
	/// name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class AspRequiredAttributeAttribute : Attribute
	{
		public AspRequiredAttributeAttribute([NotNull] string attribute)
		{
			Attribute = attribute;
		}

		[NotNull]
		public string Attribute { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class AspTypePropertyAttribute : Attribute
	{
		/// <summary>
		/// The flag is stored unchanged and cannot be altered after construction.
		/// </summary>
		public AspTypePropertyAttribute(bool createConstructorReferences)
		{
			CreateConstructorReferences = createConstructorReferences;
		}

		public bool CreateConstructorReferences { get; private set; }
	}

	/// <summary>
	/// The attribute applies to the assembly and is repeatable, so one assembly can name several
	/// namespaces.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class RazorImportNamespaceAttribute : Attribute
	{
		public RazorImportNamespaceAttribute([NotNull] string name)
		{
			Name = name;
		}

		[NotNull]
		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class RazorInjectionAttribute : Attribute
	{
		/// <summary>
		/// The type is held as a string, not a Type, so it can name a type that this assembly does
		/// not reference.
		/// </summary>
		public RazorInjectionAttribute([NotNull] string type, [NotNull] string fieldName)
		{
			Type = type;
			FieldName = fieldName;
		}

		[NotNull]
		public string Type { get; private set; }

		[NotNull]
		public string FieldName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class RazorDirectiveAttribute : Attribute
	{
		public RazorDirectiveAttribute([NotNull] string directive)
		{
			Directive = directive;
		}

		[NotNull]
		public string Directive { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class RazorPageBaseTypeAttribute : Attribute
	{
		/// <summary>
		/// This single-argument form leaves PageName null.
		/// </summary>
		public RazorPageBaseTypeAttribute([NotNull] string baseType)
		{
			BaseType = baseType;
		}

		/// <summary>
		/// Here pageName is stored even when null, which matches the CanBeNull mark on PageName.
		/// </summary>
		public RazorPageBaseTypeAttribute([NotNull] string baseType, string pageName)
		{
			BaseType = baseType;
			PageName = pageName;
		}

		[NotNull]
		public string BaseType { get; private set; }

		[CanBeNull]
		public string PageName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RazorHelperCommonAttribute : Attribute
	{
		public RazorHelperCommonAttribute()
		{ }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class RazorLayoutAttribute : Attribute
	{
		public RazorLayoutAttribute()
		{ }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RazorWriteLiteralMethodAttribute : Attribute
	{
		public RazorWriteLiteralMethodAttribute()
		{ }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RazorWriteMethodAttribute : Attribute
	{
		public RazorWriteMethodAttribute()
		{ }
	}

	/// <summary>
	/// This is the only attribute here aimed at parameters rather than types, members or the
	/// assembly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class RazorWriteMethodParameterAttribute : Attribute
	{
		public RazorWriteMethodParameterAttribute()
		{}
	}

	/// <summary>
	/// Indicates how method, constructor invocation, or property access
	/// over collection type affects the contents of the collection
	/// </summary>
	[Flags]
	public enum CollectionAccessType
	{
		/// <summary>Method does not use or modify content of the collection</summary>
		None = 0,

		/// <summary>Method only reads content of the collection but does not modify it</summary>
		Read = 1,

		/// <summary>Method can change content of the collection but does not add new elements</summary>
		ModifyExistingContent = 2,

		/// <summary>Method can add new elements to the collection</summary>
		UpdatedContent = ModifyExistingContent | 4
	}

	/// <summary>
	/// Specify what is considered to be used implicitly
	/// </summary>
	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Default combines bits 1, 2 and 4, giving 7. It may be declared before the members it
		/// uses, because enum members can refer to one another in any order.
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		/// <summary>Only entity marked with attribute considered used</summary>
		Access = 1,
		/// <summary>Indicates implicit assignment to a member</summary>
		Assign = 2,
		/// <summary>
		/// Indicates implicit instantiation of a type with fixed constructor signature.
		/// That means any unused constructor parameters won't be reported as such.
		/// </summary>
		InstantiatedWithFixedConstructorSignature = 4,
		/// <summary>Indicates implicit instantiation of a type</summary>
		InstantiatedNoFixedConstructorSignature = 8,
	}

	/// <summary>
	/// Specify what is considered to be used implicitly when marked
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>
		/// Default equals Itself, so both have the value 1.
		/// </summary>
		Default = Itself,
		/// <summary>
		/// Itself and Members are separate bits, so WithMembers (Itself | Members) is 3 and
		/// contains both.
		/// </summary>
		Itself = 1,
		/// <summary>Members of entity marked with attribute are considered used</summary>
		Members = 2,
		/// <summary>Entity marked with attribute and all its members considered used</summary>
		WithMembers = Itself | Members
	}

	/// <summary>
	/// Indicates the condition parameter of the assertion method.
	/// </summary>
	public enum AssertionConditionType
	{
		/// <summary>Indicates that the marked parameter should be evaluated to true</summary>
		IS_TRUE = 0,
		/// <summary>Indicates that the marked parameter should be evaluated to false</summary>
		IS_FALSE = 1,
		/// <summary>Indicates that the marked parameter should be evaluated to null value</summary>
		IS_NULL = 2,
		/// <summary>Indicates that the marked parameter should be evaluated to not null value</summary>
		IS_NOT_NULL = 3,
	}
	/// <summary>The marked element is never null.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
	                AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
	public sealed class NotNullAttribute : Attribute
	{}

	/// <summary>The marked element may be null.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
	                AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
	public sealed class CanBeNullAttribute : Attribute
	{}

	/// <summary>The marked method raises PropertyChanged for the named property.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
		public NotifyPropertyChangedInvocatorAttribute() {}

		public NotifyPropertyChangedInvocatorAttribute(string parameterName)
		{
			ParameterName = parameterName;
		}

		public string ParameterName { get; private set; }
	}
}
