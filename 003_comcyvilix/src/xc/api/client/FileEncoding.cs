/*
 * Lists two encodings for file content: BinHex and Base64.
 */
namespace com.cyvilix.xc.api.client 
{
				public enum FileEncoding 
				{
								BinHex,
								BinBase64
				};
}
