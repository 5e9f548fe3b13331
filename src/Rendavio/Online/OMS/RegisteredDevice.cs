/*
 * Serializable registration result wrapping the Device that holds the access token.
 */
namespace Rendavio.Online.OMS
{
	[System.Serializable]
	public class RegisteredDevice
	{
		public Device			device = null;
	}
}
