/*
 * How this machine gets and shares software; each mode binds its own set of repositories.
 */
namespace sydavia.cloud.common.Configurations
{
	public enum OperationMode
	{
		Bellaro40,
		BellaroOxygen,
		Envision40,
		BellaroVentus
	}
}
