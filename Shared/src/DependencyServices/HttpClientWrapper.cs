/*
 * Sends blocking HTTP GET, POST, PUT and DELETE requests with HttpWebRequest and reduces each
 * outcome to a bool plus an out status code and an out text or byte result. Every public method
 * builds the request, optionally writes a body, then maps the outcome the same way: true with the
 * HTTP status on a completed response, false with -1 when no response arrived, false with the
 * server's status when it answered with an error, and false with -2 for any other exception. Form
 * bodies come from UrlEncodeParameters, which relies on UrlEncodeString; one POST overload writes
 * a length-prefixed binary frame instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using VelneNia.DependencyInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.HttpClientWrapper))]

namespace Shared.DependencyServices
{
	/// <summary>
	/// The assembly attribute above registers this class as a Xamarin.Forms dependency, so callers
	/// obtain it through DependencyService rather than constructing it. It has no fields, so
	/// instances carry no state between calls.
	/// </summary>
	public class HttpClientWrapper : IHttpClientWrapper
	{
		/// <summary>
		/// ServicePointManager is static, so this handler applies to every HTTPS connection made
		/// through HttpWebRequest in the process, not only to these methods. Each new instance adds
		/// one more handler to the delegate chain.
		/// </summary>
		public HttpClientWrapper()
		{
			// Only certificates without policy errors are accepted
			ServicePointManager.ServerCertificateValidationCallback += (object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
		}

		/// <summary>
		/// Percent-encodes one string for a form body. The text is first turned into UTF-8 bytes
		/// and each byte is handled on its own, so a multi-byte character becomes several escapes:
		/// é is the bytes c3 a9 and yields %c3%a9. A null argument makes GetBytes throw, and the
		/// calling request method reports that as code -2.
		/// </summary>
		private string UrlEncodeString(string plainString)
		{
			StringBuilder sb = new StringBuilder();
			byte[] plainBytes = Encoding.UTF8.GetBytes(plainString);
			for (int ix = 0; ix < plainBytes.Length; ++ix)
			{
				// These characters are left as-is
				char ch = (char)plainBytes[ix];
				if (('0' <= ch && ch <= '9') ||
					('A' <= ch && ch < 'Z') ||
					('a' <= ch && ch < 'z'))
				{
					sb.Append(ch);
				}
				// Else, replace the char with its UTF-8 representation
				else
				{
					// The x2 format gives two lowercase hex digits, so a space becomes %20, &
					// becomes %26 and = becomes %3d. For example "a=b c" yields "a%3db%20c", which
					// keeps the separators added by UrlEncodeParameters unambiguous.
					sb.AppendFormat("%{0:x2}", Convert.ToInt32(ch));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Joins the pairs as key=value separated by &amp;, with both sides encoded; {a:1, b:2}
		/// gives "a=1&amp;b=2", in the dictionary's enumeration order. An empty dictionary gives an
		/// empty string, and a null dictionary throws, which the calling request method turns into
		/// code -2.
		/// </summary>
		private string UrlEncodeParameters(Dictionary<string, string> parameters)
		{
			StringBuilder sb = new StringBuilder();
			// This guard protects the removal below: with no pairs the builder is empty, and
			// Remove(-1, 1) would throw.
			if (parameters.Count > 0)
			{
				foreach (string key in parameters.Keys)
				{
					string value = parameters[key];
					sb.AppendFormat("{0}={1}&", UrlEncodeString(key), UrlEncodeString(value));
				}
				sb.Remove(sb.Length - 1, 1); // Remove the trailing "&"
			}
			return sb.ToString();
		}

		/// <summary>
		/// A GET whose string argument is sent as the value of a single access_token header. No
		/// body is written, so the form content type only labels the request.
		/// </summary>
		public bool MakeGetCall(string serverUrl, int timeoutSeconds,
			string headers,
			out int responseCode, out string responseString)
		{
			bool success = false;
			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(serverUrl));
				httpWebRequest.Method = "GET";
				httpWebRequest.Accept = "text/plain";
				httpWebRequest.UserAgent = "Fieldstone Mobile Client; Android; Xamarin.Forms;";
				// HttpWebRequest takes milliseconds, so 30 seconds becomes 30000. Any negative
				// input is rejected by the setter, because no whole number of seconds produces the
				// one allowed negative value, -1 ms. That exception lands in the general catch as
				// code -2.
				httpWebRequest.Timeout = timeoutSeconds * 1000; // In milliseconds
				httpWebRequest.Headers.Add("access_token", headers);
				httpWebRequest.ContentType = "application/x-www-form-urlencoded";

				// GetResponse blocks until the headers arrive or the timeout passes. It throws
				// WebException for 4xx and 5xx statuses, so this block only sees statuses the
				// request treats as completed.
				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					success = true;
					responseCode = (int) httpWebResponse.StatusCode;
					// Only 200 gets the body. Another non-error status such as 201 or 204 still
					// returns true with its code, but the text is the server's reason phrase, not
					// the body.
					if (HttpStatusCode.OK != httpWebResponse.StatusCode)
					{
						responseString = httpWebResponse.StatusDescription;
					}
					else
					{
						using (Stream resultStream = httpWebResponse.GetResponseStream())
						using (var memoryStream = new MemoryStream())
						{
							// The copy reads until the stream reports its end, so a missing or
							// wrong ContentLength does not affect the result.
							resultStream.CopyTo(memoryStream);    // Add response bytes to memory buffer
							byte[] receiveBytes = memoryStream.ToArray();
							// The body is decoded as UTF-8, whatever charset the response
							// declares.
							responseString = Encoding.UTF8.GetString(receiveBytes);
						} // End using (ms)
					}
				} // End using (httpWebResponse)
			}
			catch (WebException ex)
			{
				success = false;
				// No response means the request never got an HTTP answer, for example after a name
				// resolution failure, a refused connection, a certificate rejected by the handler
				// above, or a timeout. The code -1 marks this case, and the text carries the
				// WebExceptionStatus name followed by its numeric value.
				if (null == ex.Response)
				{
					responseCode = -1;
					responseString = String.Format("{0}. Status {1} ({2}).", ex.Message, ex.Status, (int)ex.Status);
				}
				else
				{
					// A response here is the server's error reply, so the code is its real status,
					// such as 404 or 500. The text is the exception message rather than the reply
					// body.
					responseCode = (int)((HttpWebResponse)ex.Response).StatusCode;
					responseString = ex.Message;
				}
			} catch (Exception ex) {
				success = false;
				responseCode = -2;
				responseString = String.Format("Unable to make GET call with unknown error: {0}", ex.Message);
			}
			
			return success;
		}

		/// <summary>
		/// Same flow as the single-header GET, but every dictionary pair becomes a request header,
		/// in the dictionary's order. A null dictionary fails in the loop and is reported as -2.
		/// </summary>
		public bool MakeGetCall(string serverUrl, int timeoutSeconds,
			Dictionary<string, string> headers,
			out int responseCode, out string responseString)
		{
			bool success = false;
			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(serverUrl));
				httpWebRequest.Method = "GET";
				httpWebRequest.Accept = "text/plain";
				httpWebRequest.UserAgent = "Fieldstone Mobile Client; iOS; Xamarin.Forms;";
				httpWebRequest.Timeout = timeoutSeconds * 1000; // In milliseconds
				foreach (KeyValuePair<string, string> kv in headers)
				{
					// Passing a header that HttpWebRequest reserves for its own properties, such
					// as Accept or Content-Type, makes Add throw, and that is reported as -2.
					httpWebRequest.Headers.Add(kv.Key, kv.Value);
				}
				httpWebRequest.ContentType = "application/x-www-form-urlencoded";

				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					success = true;
					responseCode = (int) httpWebResponse.StatusCode;
					if (HttpStatusCode.OK != httpWebResponse.StatusCode)
					{
						responseString = httpWebResponse.StatusDescription;
					}
					else
					{
						using (Stream resultStream = httpWebResponse.GetResponseStream())
						using (var memoryStream = new MemoryStream())
						{
							resultStream.CopyTo(memoryStream);    // Add response bytes to memory buffer
							byte[] receiveBytes = memoryStream.ToArray();
							responseString = Encoding.UTF8.GetString(receiveBytes);
						} // End using (ms)
					}
				} // End using (httpWebResponse)
			}
			catch (WebException ex)
			{
				success = false;
				if (null == ex.Response)
				{
					responseCode = -1;
					responseString = String.Format("{0}. Status {1} ({2}).", ex.Message, ex.Status, (int)ex.Status);
				}
				else
				{
					responseCode = (int)((HttpWebResponse)ex.Response).StatusCode;
					responseString = ex.Message;
				}
			} catch (Exception ex) {
				success = false;
				responseCode = -2;
				responseString = String.Format("Unable to make GET call with unknown error: {0}", ex.Message);
			}
			
			return success;
		}

		/// <summary>
		/// A POST with a form body built by UrlEncodeParameters. ContentLength is the UTF-8 byte
		/// count of that text; because the encoded text is pure ASCII, it equals the character
		/// count.
		/// </summary>
		public bool MakePostCall(string serverUrl, int timeoutSeconds,
			 Dictionary<string, string> parameters,
			 out int responseCode, out string responseString)
		{
			bool success = false;
			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(serverUrl));
				httpWebRequest.Method = "POST";
				httpWebRequest.Accept = "text/plain";
				httpWebRequest.UserAgent = "Fieldstone Mobile Client; Android; Xamarin.Forms;";
				httpWebRequest.Timeout = timeoutSeconds * 1000; // In milliseconds

				string postString = UrlEncodeParameters(parameters);
				byte[] bytePostString = Encoding.UTF8.GetBytes(postString);

				httpWebRequest.ContentType = "application/x-www-form-urlencoded";
				// ContentLength has to be set before GetRequestStream, and the bytes written must
				// match it exactly; writing more or fewer makes the request fail.
				httpWebRequest.ContentLength = bytePostString.Length;
				using (Stream stream = httpWebRequest.GetRequestStream())
				{
					stream.Write(bytePostString, 0, bytePostString.Length);
					stream.Close();
				}

				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					success = true;
					responseCode = (int) httpWebResponse.StatusCode;
					if (HttpStatusCode.OK != httpWebResponse.StatusCode)
					{
						responseString = httpWebResponse.StatusDescription;
					}
					else
					{
						using (Stream resultStream = httpWebResponse.GetResponseStream())
						using (var memoryStream = new MemoryStream())
						{
							resultStream.CopyTo(memoryStream);    // Add response bytes to memory buffer
							byte[] receiveBytes = memoryStream.ToArray();
							responseString = Encoding.UTF8.GetString(receiveBytes);
						} // End using (ms)
					}
				} // End using (httpWebResponse)
			}
			catch (WebException ex)
			{
				success = false;
				if (null == ex.Response)
				{
					responseCode = -1;
					responseString = String.Format("{0}. Status {1} ({2}).", ex.Message, ex.Status, (int)ex.Status);
				}
				else
				{
					responseCode = (int)((HttpWebResponse)ex.Response).StatusCode;
					responseString = ex.Message;
				}
			} catch (Exception ex) {
				success = false;
				responseCode = -2;
				responseString = String.Format("Unable to make POST call with unknown error: {0}", ex.Message);
			}

			return success;
		}

		/// <summary>
		/// A generic POST in which the caller picks the content type and the text is sent as UTF-8.
		/// Unlike the other overloads, success starts true and is cleared only in the catch blocks.
		/// An error reply returns the server's body instead of the exception message.
		/// </summary>
		public bool MakePostCall(string serverUrl, int timeoutSeconds,
				string contentType,
				string contentString,
				out int responseCode, out string responseString)
		{
			bool success = true;

			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(new System.Uri(serverUrl));
				httpWebRequest.Method = "POST";
				httpWebRequest.Accept = "tex/plain";
				httpWebRequest.UserAgent = "Fentenia Time Tracker Backend Server;";
				httpWebRequest.Timeout = timeoutSeconds * 1000; // In milliseconds

				// Lengths are counted in bytes, so "é" is one character but sets ContentLength to
				// 2.
				byte[] byteContent = Encoding.UTF8.GetBytes(contentString);
				httpWebRequest.ContentType = contentType;
				httpWebRequest.ContentLength = byteContent.Length;
				using (var requestStream = httpWebRequest.GetRequestStream())
				{
					requestStream.Write(byteContent, 0, byteContent.Length);
				} // End using (requestStream)

				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					if (HttpStatusCode.OK != httpWebResponse.StatusCode)
					{
						responseCode = (int) httpWebResponse.StatusCode;
						responseString = httpWebResponse.StatusDescription;
					}
					else
					{
						responseCode = (int) httpWebResponse.StatusCode;
						using (Stream resultStream = httpWebResponse.GetResponseStream())
						using (var memoryStream = new MemoryStream())
						{
							resultStream.CopyTo(memoryStream);    // Add response bytes to memory buffer
							byte[] receiveBytes = memoryStream.ToArray();
							responseString = Encoding.UTF8.GetString(receiveBytes);
						} // End using (ms)
					}
				} // End using (httpWebResponse)
			}
			catch (WebException ex)
			{
				success = false;
				if (null == ex.Response)
				{
					responseCode = -1;
					responseString = String.Format("{0}. Status: {1} ({2}).", ex.Message, ex.Status, (int)ex.Status);
				}
				else
				{
					responseCode = (int)((HttpWebResponse)ex.Response).StatusCode;
					// Reads the error reply's body, such as a validation message sent with a 400,
					// and decodes it as UTF-8 so the caller sees the server's own explanation.
					Stream resultStream = ex.Response.GetResponseStream();
					using (var memoryStream = new MemoryStream())
					{
						resultStream.CopyTo(memoryStream);    // Add response bytes to memory buffer
						byte[] receiveBytes = memoryStream.ToArray();
						responseString = Encoding.UTF8.GetString(receiveBytes);
					} // End using (ms)
				}
			} catch (Exception ex) {
				success = false;
				responseCode = -2;
				responseString = String.Format("Unable to make POST call with unknown error: {0}", ex.Message);
			}

			return success;
		}

		/// <summary>
		/// A POST that sends contactObject as given, without passing it through
		/// UrlEncodeParameters, together with access_token and water_mark headers. The caller must
		/// supply text already in the shape the server expects, because it is labelled as a form
		/// body.
		/// </summary>
		public bool MakePostCall(string serverUrl, int timeoutSeconds,
			string accessToken, string watermark, string contactObject,
			out int responseCode, out string responseString)
		{
			bool success = false;

			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(serverUrl));
				httpWebRequest.Method = "POST";
				httpWebRequest.Accept = "text/plain";
				httpWebRequest.UserAgent = "Fieldstone Mobile Client; Android; Xamarin.Forms;";
				httpWebRequest.Timeout = timeoutSeconds * 1000; // In milliseconds
				httpWebRequest.Headers.Add("access_token", accessToken);
				httpWebRequest.Headers.Add("water_mark", watermark);

				byte[] postBytes = Encoding.UTF8.GetBytes(contactObject);

				httpWebRequest.ContentType = "application/x-www-form-urlencoded";
				httpWebRequest.ContentLength = postBytes.Length;
				using (Stream stream = httpWebRequest.GetRequestStream())
				{
					stream.Write(postBytes, 0, postBytes.Length);
					stream.Close();
				}

				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					success = true;
					responseCode = (int) httpWebResponse.StatusCode;
					if (HttpStatusCode.OK != httpWebResponse.StatusCode)
					{
						responseString = httpWebResponse.StatusDescription;
					}
					else
					{
						using (Stream resultStream = httpWebResponse.GetResponseStream())
						using (var memoryStream = new MemoryStream())
						{
							resultStream.CopyTo(memoryStream);    // Add response bytes to memory buffer
							byte[] receiveBytes = memoryStream.ToArray();
							responseString = Encoding.UTF8.GetString(receiveBytes);
						} // End using (ms)
					}
				} // End using (httpWebResponse)
			}
			catch (WebException ex)
			{
				success = false;
				if (null == ex.Response)
				{
					responseCode = -1;
					responseString = String.Format("{0}. Status {1} ({2}).", ex.Message, ex.Status, (int)ex.Status);
				}
				else
				{
					responseCode = (int)((HttpWebResponse)ex.Response).StatusCode;
					responseString = ex.Message;
				}
			} catch (Exception ex) {
				success = false;
				responseCode = -2;
				responseString = String.Format("Unable to make POST call with unknown error: {0}", ex.Message);
			}

			return success;
		}

		/// <summary>
		/// A POST whose body is contactObject as UTF-8, with no extra headers. Both the written
		/// bytes and ContentLength come from contactObject.
		/// </summary>
		public bool MakePostCall(string serverUrl, int timeoutSeconds,
									Dictionary<string, string> parameters, string contactObject,
									out int responseCode, out string responseString)
		{
			bool success = false;

			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(serverUrl));
				httpWebRequest.Method = "POST";
				httpWebRequest.Accept = "text/plain";
				httpWebRequest.UserAgent = "Fieldstone Mobile Client; Android; Xamarin.Forms;";
				httpWebRequest.Timeout = timeoutSeconds * 1000; // In milliseconds

				string postString = UrlEncodeParameters(parameters);

				byte[] postBytes = Encoding.UTF8.GetBytes(contactObject);

				httpWebRequest.ContentType = "application/x-www-form-urlencoded";
				httpWebRequest.ContentLength = postBytes.Length;
				using (Stream stream = httpWebRequest.GetRequestStream())
				{
					stream.Write(postBytes, 0, postBytes.Length);
					stream.Close();
				}

				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					success = true;
					responseCode = (int) httpWebResponse.StatusCode;
					if (HttpStatusCode.OK != httpWebResponse.StatusCode)
					{
						responseString = httpWebResponse.StatusDescription;
					}
					else
					{
						using (Stream resultStream = httpWebResponse.GetResponseStream())
						using (var memoryStream = new MemoryStream())
						{
							resultStream.CopyTo(memoryStream);    // Add response bytes to memory buffer
							byte[] receiveBytes = memoryStream.ToArray();
							responseString = Encoding.UTF8.GetString(receiveBytes);
						} // End using (ms)
					}
				} // End using (httpWebResponse)
			}
			catch (WebException ex)
			{
				success = false;
				if (null == ex.Response)
				{
					responseCode = -1;
					responseString = String.Format("{0}. Status {1} ({2}).", ex.Message, ex.Status, (int)ex.Status);
				}
				else
				{
					responseCode = (int)((HttpWebResponse)ex.Response).StatusCode;
					responseString = ex.Message;
				}
			} catch (Exception ex) {
				success = false;
				responseCode = -2;
				responseString = String.Format("Unable to make POST call with unknown error: {0}", ex.Message);
			}

			return success;
		}

		/// <summary>
		/// A PUT to serverUrl with contactId appended directly and no separator added. A base
		/// ending in a slash plus id 42 targets that path followed by 42; a base without the slash
		/// merges the id into its last segment.
		/// </summary>
		public bool MakePutCall(string serverUrl, int timeoutSeconds,
								string accessToken, string contactId, string contactObject,
								out int responseCode, out string responseString)
		{
			bool success = false;

			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(serverUrl + contactId));
				httpWebRequest.Method = "PUT";
				httpWebRequest.Accept = "text/plain";
				httpWebRequest.UserAgent = "Fieldstone Mobile Client; Android; Xamarin.Forms;";
				httpWebRequest.Timeout = timeoutSeconds * 1000; // In milliseconds
				httpWebRequest.Headers.Add("access_token", accessToken);

				byte[] postBytes = Encoding.UTF8.GetBytes(contactObject);

				httpWebRequest.ContentType = "application/x-www-form-urlencoded";
				httpWebRequest.ContentLength = postBytes.Length;
				using (Stream stream = httpWebRequest.GetRequestStream())
				{
					stream.Write(postBytes, 0, postBytes.Length);
					stream.Close();
				}

				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					success = true;
					responseCode = (int) httpWebResponse.StatusCode;
					if (HttpStatusCode.OK != httpWebResponse.StatusCode)
					{
						responseString = httpWebResponse.StatusDescription;
					}
					else
					{
						using (Stream resultStream = httpWebResponse.GetResponseStream())
						using (var memoryStream = new MemoryStream())
						{
							resultStream.CopyTo(memoryStream);    // Add response bytes to memory buffer
							byte[] receiveBytes = memoryStream.ToArray();
							responseString = Encoding.UTF8.GetString(receiveBytes);
						} // End using (ms)
					}
				} // End using (httpWebResponse)
			}
			catch (WebException ex)
			{
				success = false;
				if (null == ex.Response)
				{
					responseCode = -1;
					responseString = String.Format("{0}. Status {1} ({2}).", ex.Message, ex.Status, (int)ex.Status);
				}
				else
				{
					responseCode = (int)((HttpWebResponse)ex.Response).StatusCode;
					responseString = ex.Message;
				}
			} catch (Exception ex) {
				success = false;
				responseCode = -2;
				responseString = String.Format("Unable to make POST call with unknown error: {0}", ex.Message);
			}

			return success;
		}

		/// <summary>
		/// A DELETE to serverUrl with contactId appended the same way as in the PUT, plus an
		/// access_token header and no body.
		/// </summary>
		public bool MakeDeleteCall(string serverUrl, int timeoutSeconds,
								string accessToken, string contactId,
								out int responseCode, out string responseString)
		{
			bool success = false;

			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(serverUrl + contactId));
				httpWebRequest.Method = "DELETE";
				httpWebRequest.Accept = "text/plain";
				httpWebRequest.UserAgent = "Fieldstone Mobile Client; Android; Xamarin.Forms;";
				httpWebRequest.Timeout = timeoutSeconds * 1000; // In milliseconds
				httpWebRequest.Headers.Add("access_token", accessToken);
				httpWebRequest.ContentType = "application/x-www-form-urlencoded";

				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					success = true;
					responseCode = (int) httpWebResponse.StatusCode;
					if (HttpStatusCode.OK != httpWebResponse.StatusCode)
					{
						responseString = httpWebResponse.StatusDescription;
					}
					else
					{
						using (Stream resultStream = httpWebResponse.GetResponseStream())
						using (var memoryStream = new MemoryStream())
						{
							resultStream.CopyTo(memoryStream);    // Add response bytes to memory buffer
							byte[] receiveBytes = memoryStream.ToArray();
							responseString = Encoding.UTF8.GetString(receiveBytes);
						} // End using (ms)
					}
				} // End using (httpWebResponse)
			}
			catch (WebException ex)
			{
				success = false;
				if (null == ex.Response)
				{
					responseCode = -1;
					responseString = String.Format("{0}. Status {1} ({2}).", ex.Message, ex.Status, (int)ex.Status);
				}
				else
				{
					responseCode = (int)((HttpWebResponse)ex.Response).StatusCode;
					responseString = ex.Message;
				}
			} catch (Exception ex) {
				success = false;
				responseCode = -2;
				responseString = String.Format("Unable to make DETETE call with unknown error: {0}", ex.Message);
			}

			return success;
		}

		/// <summary>
		/// The same form POST as the dictionary overload above, but the result is raw bytes. On a
		/// non-200 status or any failure, the bytes are the UTF-8 text of the description or error
		/// message, so only the flag and the code tell a payload apart from a message.
		/// </summary>
		public bool MakePostCall(string serverUrl, int timeoutSeconds,
									Dictionary<string, string> parameters,
									out int responseCode, out byte[] responseBytes)
		{
			bool success = false;

			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(serverUrl));
				httpWebRequest.Method = "POST";
				httpWebRequest.Accept = "text/plain";
				httpWebRequest.UserAgent = "Fieldstone Mobile Client; Android; Xamarin.Forms;";
				httpWebRequest.Timeout = timeoutSeconds * 1000; // In milliseconds

				string postString = UrlEncodeParameters(parameters);
				byte[] bytePostString = Encoding.UTF8.GetBytes(postString);

				httpWebRequest.ContentType = "application/x-www-form-urlencoded";
				httpWebRequest.ContentLength = bytePostString.Length;
				using (Stream stream = httpWebRequest.GetRequestStream())
				{
					stream.Write(bytePostString, 0, bytePostString.Length);
					stream.Close();
				}

				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					success = true;
					responseCode = (int) httpWebResponse.StatusCode;
					if (HttpStatusCode.OK != httpWebResponse.StatusCode)
					{
						responseBytes = Encoding.UTF8.GetBytes(httpWebResponse.StatusDescription);
					}
					else
					{
						using (Stream resultStream = httpWebResponse.GetResponseStream())
						using (var memoryStream = new MemoryStream())
						{
							resultStream.CopyTo(memoryStream);    // Add response bytes to memory buffer
							responseBytes = memoryStream.ToArray();
						} // End using (ms)
					}
				} // End using (httpWebResponse)
			}
			catch (WebException ex)
			{
				success = false;
				if (null == ex.Response)
				{
					responseCode = -1;
					responseBytes = Encoding.UTF8.GetBytes(String.Format("{0}. Status {1} ({2}).", ex.Message, ex.Status, (int)ex.Status));
				}
				else
				{
					responseCode = (int)((HttpWebResponse)ex.Response).StatusCode;
					responseBytes = Encoding.UTF8.GetBytes(ex.Message);
				}
			} catch (Exception ex) {
				success = false;
				responseCode = -2;
				responseBytes = Encoding.UTF8.GetBytes(String.Format("Unable to make POST call with unknown error: {0}", ex.Message));
			}

			return success;
		}

		/// <summary>
		/// Uploads a binary frame in this order: the parameter count, then each key and value as a
		/// length followed by its UTF-8 bytes, then the upload length and the upload bytes. Each
		/// length is a 4-byte int from BitConverter, in the platform's byte order. For {id: 7} and
		/// a 3-byte upload, the body is 4 + 4 + 2 + 4 + 1 + 4 + 3 = 22 bytes.
		/// </summary>
		public bool MakePostCall(string serverUrl, int timeoutSeconds,
			Dictionary<string, string> parameters,
			byte[] uploadBytes,
			out int responseCode, out string responseString)
		{
			bool success = false;

			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(serverUrl));
				httpWebRequest.Method = "POST";
				httpWebRequest.ContentType = "application/octet-stream";
				httpWebRequest.UserAgent = "Fieldstone Mobile Client; Android; Xamarin.Forms;";
				httpWebRequest.Timeout = timeoutSeconds * 1000; // In milliseconds

				using (Stream stream = httpWebRequest.GetRequestStream())
				{
					byte[] byteArray = BitConverter.GetBytes(parameters.Count);
					stream.Write(byteArray, 0, byteArray.Length);
					// Pairs are written in the dictionary's enumeration order, and the count
					// written first tells the receiver how many pairs to read. Each length is a
					// byte count, so a key "é" is prefixed with 2.
					foreach (string key in parameters.Keys)
					{
						string value = parameters[key];
						byte[] byteKey = Encoding.UTF8.GetBytes(key);
						byte[] byteValue = Encoding.UTF8.GetBytes(value);
						byteArray = BitConverter.GetBytes(byteKey.Length);
						stream.Write(byteArray, 0, byteArray.Length);
						stream.Write(byteKey, 0, byteKey.Length);
						byteArray = BitConverter.GetBytes(byteValue.Length);
						stream.Write(byteArray, 0, byteArray.Length);
						stream.Write(byteValue, 0, byteValue.Length);
					}
					// A null uploadBytes throws here after the parameters are already written, and
					// it is reported as -2.
					byteArray = BitConverter.GetBytes(uploadBytes.Length);
					stream.Write(byteArray, 0, byteArray.Length);
					stream.Write(uploadBytes, 0, uploadBytes.Length);
				}

				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					success = true;
					responseCode = (int) httpWebResponse.StatusCode;
					if (HttpStatusCode.OK != httpWebResponse.StatusCode)
					{
						responseString = httpWebResponse.StatusDescription;
					}
					else
					{
						using (Stream resultStream = httpWebResponse.GetResponseStream())
						using (var memoryStream = new MemoryStream())
						{
							resultStream.CopyTo(memoryStream);    // Add response bytes to memory buffer
							byte[] receiveBytes = memoryStream.ToArray();
							responseString = Encoding.UTF8.GetString(receiveBytes);
						} // End using (ms)
					}
				} // End using (httpWebResponse)
			}
			catch (WebException ex)
			{
				success = false;
				if (null == ex.Response)
				{
					responseCode = -1;
					responseString = String.Format("{0}. Status {1} ({2}).", ex.Message, ex.Status, (int)ex.Status);
				}
				else
				{
					responseCode = (int)((HttpWebResponse)ex.Response).StatusCode;
					responseString = ex.Message;
				}
			} catch (Exception ex) {
				success = false;
				responseCode = -2;
				responseString = String.Format("Unable to make POST call with unknown error: {0}", ex.Message);
			}

			return success;
		}
	}
}
