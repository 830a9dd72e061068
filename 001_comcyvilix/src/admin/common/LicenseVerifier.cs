#region Using directives

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using com.cyvilix.common;
#endregion

namespace com.cyvilix.admin.common 
{
	/// <summary>
	/// This class verifies if the evaluation license is expired or not.
	/// It compares the dates from c# system and the dates stored in signed key file.
	/// </summary>
	public class LicenseVerifier
	{

		#region "Private Data Members"

		/// <summary>
		/// Public key only; it can verify signatures but not create them.
		/// </summary>
		const string _pkey = @"<RSAKeyValue><Modulus>rnyz7CvGzY3EZ3QKR6g33D3iLZD+BxJe+vd+cQLL1yTKOZbJ37L8hH1FUtgEv0NU7ChQ7n+rIG5Yc3M0dHqxKvWYopv4C7D7IwRToYz4C20j0Xf7PNcdbS997D7DhHMPPLZrXVpG65RGNGmGrqh6laQdSrEo6vxkVCUnkBrJhJM=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		static string GIBBERISH_PART_OF_KEY = "LICENSE_SALT_PLACEHOLDER";
		/// <summary>
		/// Computed once when the class is first used, so CyvilixHome must already be set by then
		/// or the path is built from a null home.
		/// </summary>
		static string KeyFilePath = createKeyFilePath();
		static string KeyMissingMessage = "License key not found - " + KeyFilePath + ". \r\n Please contact cyviLix Technologies (support@vendor.example) to obtain a valid license key.";
		static string KeyExpiredMessage = "License key expired. Please contact support@vendor.example \r\n to renew evaluation license or purchase a production license.";
		static string InvalidKeyMessage = "Invalid license key - " + KeyFilePath + ". \r\n Please contact cyviLix Technologies (support@vendor.example) to obtain a valid license.";
		static LicenseVerifier _instance = null;
		
		#endregion

		#region "Public Data Members"

		public string DisplayMessage;

		#endregion

		#region "Private Data Members for license file"

		string _company;
		string _expiry;
		int _agentCount;
		byte[] _hkey; 

		#endregion 
		
		#region Helper methods
	
		static string createKeyFilePath() 
		{
			string _m = CyvilixConstants.CyvilixHome;
			return _m + Path.DirectorySeparatorChar + "mpulsekey.xml";
		}

		#endregion


		private LicenseVerifier() {}
        
		public static LicenseVerifier GetInstance() 
		{
			if (_instance == null) 
				_instance = new LicenseVerifier();

			return _instance;
		}

		public bool IsExpired() 
		{
			// Starts as expired, so every path that does not reach a valid, unexpired signature
			// reports expired.
			bool _b = true; 
			if (CheckKeyFile())
			{
				try 
				{
					ReadKeyFile();
				}
				catch(Exception) 
				{
					DisplayMessage = InvalidKeyMessage;
					throw;
				}
				// The signed text joins company, expiry, agent count and the fixed suffix with
				// "+"; a license with the expiry "2020-01-31" and 5 agents signs
				// "Name+2020-01-31+5+" followed by the suffix. Any change to this format
				// invalidates every issued key.
				string _msg = _company + "+" + _expiry + "+" + _agentCount + "+" + GIBBERISH_PART_OF_KEY;
				if (VerifySignature(_msg, _hkey))
				{
					// The expiry day itself is still valid; only dates after it count as expired.
					if (DateTime.Compare(DateTime.Today, DateTime.Parse(_expiry)) > 0)
					{
						DisplayMessage = KeyExpiredMessage;
					}
					else _b = false;
				}				
				else DisplayMessage = InvalidKeyMessage;
			}
			else
				DisplayMessage = KeyMissingMessage;

			
			return _b;
		}
		
		private bool CheckKeyFile()
		{
			bool _b = false;
			try 
			{
				_b = File.Exists(KeyFilePath);
			}
			catch(Exception) {}

			return _b;
		}
		

		private bool VerifySignature(string msg, byte[] hkey)
		{
			bool _b = false;
			
			// convert the message to bytes.
			UnicodeEncoding _ByteConverter = new UnicodeEncoding();
			// UTF-16 encoding of the text; the signer must have hashed the same bytes.
			byte[] _msg = _ByteConverter.GetBytes(msg);

			// generate msgHash (hash of message).
			SHA1 _Sha1 = new SHA1Managed();
			byte[] _msgHash = _Sha1.ComputeHash(_msg);

			// Create RSA key object.
			RSACryptoServiceProvider _rsa = new RSACryptoServiceProvider();
			_rsa.FromXmlString(_pkey);

			// verify that hkey is a valid signature of msgHash.
			_b = LicenseVerifier.RSAVerifyHash(_msgHash, hkey, _rsa.ExportParameters(false), "SHA1");
			
			return _b;
		}

		
		public static bool RSAVerifyHash(byte[] HashValue, byte[] SignedHashValue, RSAParameters RSAKeyInfo, string HashAlg)
		{
			try 
			{
				// Create a new RSACryptoProvider to import provide RSA info.
				RSACryptoServiceProvider _RSACrypto = new RSACryptoServiceProvider();
				_RSACrypto.ImportParameters(RSAKeyInfo);
	
				//The RSAPKCS1SignatureDeformatter allows us to use a verification method.
				RSAPKCS1SignatureDeformatter _RSADta = new RSAPKCS1SignatureDeformatter(_RSACrypto);
				_RSADta.SetHashAlgorithm(HashAlg);
            
				// Returns false rather than throwing when the signature does not match or the key
				// cannot be used.
				return _RSADta.VerifySignature(HashValue, SignedHashValue); 
			}
			catch (CryptographicException) 
			{
				// return false if there was an error.
				return false;
			}
		}
		

		private void ReadKeyFile() 
		{
			int _hlen = 0; 
			XmlTextReader _xmlReader = new XmlTextReader(KeyFilePath);
			// Stops the reader from fetching external entities or DTDs referenced by the key file.
			_xmlReader.XmlResolver = null;
			try 
			{
				while (_xmlReader.Read()) 
				{
					if (_xmlReader.NodeType == XmlNodeType.Element) 
					{
						switch (_xmlReader.Name) 
						{
							case "Company": 
								_company = _xmlReader.ReadElementString();
								break;
							case "ExpiryDate":
								_expiry = _xmlReader.ReadElementString();
								break;
							case "Hlen":
								// Hlen must appear before Hkey in the file, since the buffer is
								// sized from it; otherwise the buffer has length zero.
								_hlen = Convert.ToInt32(_xmlReader.ReadElementString());
								break;
							case "Hkey":
								try 
								{
									_hkey = new byte[_hlen];
									// Hkey is stored as hex text, two characters per byte.
									_xmlReader.ReadBinHex(_hkey, 0, _hlen);
								}
								catch (Exception) 
								{
									throw;
								}
								break;
							case "AgentCount":
								_agentCount = Convert.ToInt32(_xmlReader.ReadElementString());
								break;
							default:
								break;
						}
					}
				}
				_xmlReader.Close();
			}
			catch (Exception) 
			{
				_xmlReader.Close();
				throw;
			}
		}
	}
}
