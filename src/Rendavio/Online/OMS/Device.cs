/*
 * Plain serializable record holding a device's federated id and access token.
 */
namespace Rendavio.Online.OMS
{
	[System.Serializable]
	public class Device
	{
		public string				federated_id = string.Empty;
		public string				ubimobi_access_token = string.Empty;
	}
}
