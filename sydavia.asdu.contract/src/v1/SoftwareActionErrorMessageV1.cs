namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System;

	/// <summary>
	/// Reports a failed action; ErrorCode is a 32-bit int, so HRESULT values such as 0x80070057
	/// arrive as negative numbers.
	/// </summary>
	public class SoftwareActionErrorMessageV1 : ComponentVersionMessage
	{ 
		public SoftwareActionErrorMessageV1()
			: base(contract.Version.Ver1, MessageNames.SoftwareActionError)
		{ }

		/*
		 *  Example error codes, these can be anything
		 *	0x80040154	Class not registered	This error may occur if the DLL is not correctly registered.
		 *	0x80070057	One or more arguments are not valid	This error may occur if you have upgraded your operating system and failed to uninstall and install the DLL.
		 *	0x800A1008	ItemSet does not return a value to ItemGet	This error may occur if you are trying to use the component with IIS and the "Run in its own memory space" option is unchecked.
			0x80110008	This function may only be called if the Exception pointers are set	The DLL code has not provided a value for the Exception pointers. The DLL will have to be amended.
			0x80110011	Dispatch function did not provide an interface pointer	The component attempted to use an interface, but the DLL code did not provide a pointer to that interface.
			0x800410A5	Invalid interface name	getIDsOfNames failed when getting the DISPID for an interface method call: maybe the method does not exist. Check the TLB files containing the interfaces, and check that the DLL code is correctly implementing the interfaces.
			0x800410A6	Invalid method name	getIDsOfNames failed when getting the DISPID for a method call: maybe the method does not exist. Check the TLB file containing the interface, and check that the DLL code is correctly implementing the interface.
			0x80080005	Server execution failed.
		 */
		[JsonProperty("actionid")]
		public Guid ActionId { get; set; }

		[JsonProperty("errormessage")]
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Codes at or above 0x80000000 need an unchecked cast to fit in this int.
		/// </summary>
		[JsonProperty("errorcode")]
		public int ErrorCode { get; set; }
	}
}
