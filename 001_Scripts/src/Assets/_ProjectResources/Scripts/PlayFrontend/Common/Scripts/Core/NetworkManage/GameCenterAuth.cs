/*
 * Serializable holder of seven settable properties: player id, bundle id, name, public key URL,
 * signature, salt and a 64-bit timestamp.
 */
using System;

namespace CaGameLib
{
	[Serializable]
	public class GameCenterAuth
	{
		#region Properties

		public string PlayerId { get; set; }
		public string BundleId { get; set; }
		public string Name { get; set; }
		public string PublicKeyUrl { get; set; }
		public string Signature { get; set; }
		public string Salt { get; set; }
		public UInt64 Timestamp { get; set; }

		#endregion
	}
}
