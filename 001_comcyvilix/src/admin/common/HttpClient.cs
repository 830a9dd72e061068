/*
 * Downloads the resource at the static url into the static file path, so both properties must be
 * set before CreateJob runs. CreateJob first sends a best-effort request to an update-check
 * script, passing url as a query parameter, and drops both the response and any error. It then
 * fetches url itself and copies the body byte by byte into a newly created file.
 */
#region Using directives

using System;
using System.IO;
using System.Net;

using System.Timers;

using com.cyvilix.common;
#endregion

namespace com.cyvilix.admin.common 
{
	public class HttpClient
	{
		static string url_;
		static string fileName_;

		public static string url 
		{
			get 
			{
				return url_;
			}
			set 
			{
				url_ = value;
			}
		}
		
		public static string file 
		{
			get 
			{
				return fileName_;
			}
			set 
			{
				fileName_ = value;
			}
		}
        
		public static void CreateJob(string[] args) 
		{
			string _url;
			
			try 
			{
				string _strDel = "/";

				char[] _cSeparator =_strDel.ToCharArray(); 
				string[] _urlParts = url.Split(_cSeparator, 10);

				// Reads the second-to-last slash segment, e.g. "1.2" from ".../1.2/a.zip". A url
				// with no slash gives index -1, and the empty catch swallows the exception.
				string _version = _urlParts[_urlParts.Length - 2];
				string _getUrl = "http://updates.example/cgi-bin/checkForUpdate.pl?dir=" + url;
				
				WebRequest _getRequest = WebRequest.Create( _getUrl );
				_getRequest.Proxy = WebProxy.GetDefaultProxy();

				Stream _getStream = null;
				_getStream = _getRequest.GetResponse().GetResponseStream();
				_getStream.Close();
			}
			catch (Exception) {}

			_url = url;

			WebRequest _httpWebRequest = WebRequest.Create(_url);
			_httpWebRequest.Proxy = WebProxy.GetDefaultProxy();

			Stream _httpWebStream = null;
			try 
			{
				_httpWebStream = _httpWebRequest.GetResponse().GetResponseStream();
			}
			catch(Exception e) 
			{
				// A failed fetch is logged and returns before any file is created.
				Log.Error("Cyvilix ErrorCode HTCL1001: Http Client: Webserver returned this: ", e);
				return;
			}
			StreamReader httpWebStreamReader = new StreamReader( _httpWebStream );
		
			int i;

			// CreateNew throws if the target file already exists, and that exception is not caught
			// here; the response and the file are closed all the same.
			using (httpWebStreamReader)
			using (FileStream _file = new FileStream(file, FileMode.CreateNew))
			{
				while ((i = _httpWebStream.ReadByte()) != -1)
					_file.WriteByte((byte)i);
			}
			
		}
	}
}
