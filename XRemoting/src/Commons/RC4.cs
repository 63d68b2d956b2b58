namespace XRemoting.Commons
{
	using System.Text;

	/// <summary>
	/// Methods for crypting data.
	/// </summary>
	internal class RC4
	{
		#region Constants
		private const int BOX_SIZE = 0xFF;
		#endregion

		#region Provate members
        private readonly string key;
        private byte[] box;
		private readonly Encoding keyEncoding;
		#endregion

		#region Construcor
		/// <summary>
		/// Initialize a new instance of RC4.
		/// </summary>
		/// <param name="keyParam">String key of cryptography.</param>
		internal RC4(string keyParam) : this (keyParam, Encoding.ASCII)
		{
		}

		/// <summary>
		/// Initialize a new instance of RC4.
		/// </summary>
		/// <param name="keyParam">String key of cryptography.</param>
		/// <param name="keyEncoding">String key encoding.</param>
		internal RC4(string keyParam, Encoding keyEncoding)
		{
			this.key = keyParam;
			this.keyEncoding = keyEncoding;
			this.GenerateKeyBox();
		}
		#endregion
		#region Property
		/// <summary>
		/// Gets the string key 
		/// </summary>
		internal string Key{get{return key;}}
		#endregion

		#region Private methods
		private void GenerateKeyBox()
		{
			this.box = new byte[BOX_SIZE];
			for (int i = 0; i < BOX_SIZE; i++)
				box[i] = (byte)i;

            byte[] aKeyByte = Encoding.Convert(Encoding.Unicode, this.keyEncoding, Encoding.Unicode.GetBytes(this.key));
			int tIndex = 0;
			int keyLen = aKeyByte.Length;
			for (int sIndex = 0; sIndex < BOX_SIZE; sIndex++)
			{
				tIndex = (tIndex + this.box[sIndex] + aKeyByte[sIndex % keyLen]) % BOX_SIZE;
				byte tmp = this.box[sIndex];
				this.box[sIndex] = this.box[tIndex];
				this.box[tIndex] = tmp;
			}
		}
		#endregion

		#region Internal methods
		/// <summary>
		/// Encrypt data.
		/// </summary>
		/// <param name="plainDataParam">Bytes array to encrypt.</param>
		/// <returns>Byte array encrypted.</returns>
		internal byte[] Encrypt(byte[] plainDataParam)
		{
            byte[] cipherData = new byte[plainDataParam.Length];
            byte[] workingBox = new byte[BOX_SIZE];
            this.box.CopyTo(workingBox, 0);
			long sIndex = 0;
			long tIndex = 0;
			for (int i = 0; i < plainDataParam.Length; i++)
			{
				sIndex = (sIndex + 1) % BOX_SIZE;
				tIndex = (tIndex + workingBox[sIndex]) % BOX_SIZE;
				byte temp = workingBox[sIndex];
				workingBox[sIndex] = workingBox[tIndex];
				workingBox[tIndex] = temp;
				byte plainByte = plainDataParam[i];
				byte cipherByte = workingBox[(workingBox[sIndex] + workingBox[tIndex]) % BOX_SIZE];
				cipherData[i] = (byte)(plainByte ^ cipherByte);
			}
			return cipherData;
		}

		/// <summary>
		/// Decrypt data.
		/// </summary>
		/// <param name="cryptedData">Byte array.</param>
		/// <returns>Byte array decrypted.</returns>
		internal byte[] Decrypt(byte[] cryptedData)
		{
			return this.Encrypt(cryptedData);
		}
		#endregion
	}
}
