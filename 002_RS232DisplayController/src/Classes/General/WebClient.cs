/*
 * Sends a form POST, or a plain GET when no fields are given, and returns the response body as
 * text. Common's platform flags choose how the request is sent. On Windows the form body is
 * encoded by hand and sent with HttpWebRequest, and on Linux WebClientCustom.UploadValues does the
 * work. Both paths use HTTP/1.0. Failures never reach the caller: they end as an empty string,
 * after one retry on the Windows path.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace RS232_Display_Controller.Classes.General
{
    /// <summary>
    /// A WebClient whose every request is set to HTTP/1.0; the Linux path below uses it for both
    /// POST and GET.
    /// </summary>
    public class WebClientCustom:WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = (HttpWebRequest)base.GetWebRequest(address);
            request.ProtocolVersion = HttpVersion.Version10;
            return request;
        }
    }

    class WebUtils
    {
        /// <summary>
        /// Returns the body text, or an empty string on failure or when neither IsWindows nor
        /// IsLinux is true. noRetry and count drive a single retry: the first failure calls this
        /// method again with noRetry set, so a second failure is final.
        /// </summary>
        public static string postForResponse(Uri URI, NameValueCollection data, bool noRetry = false, int count = 0)
        {
            string response = "";
            try
            {
                if (Common.IsWindows == true)
                {
                    try
                    {
                        if (data != null)
                        {
                            string datastring = "";
                            int fieldCount = 0;
                            // transform namevaluecollection to body of post as string
                            foreach (string k in data)
                            {
                                if (fieldCount > 0)
                                {
                                    datastring += "&";
                                }
                                // Form encoding: EscapeDataString percent-encodes everything
                                // outside the unreserved set, then %20 becomes +, so key "a b"
                                // with value "x&y" gives "a+b=x%26y"; pairs are joined with &.
                                datastring += Uri.EscapeDataString(k).Replace("%20", "+") + "=" + Uri.EscapeDataString(data[k]).Replace("%20", "+");
                                fieldCount++;
                            }

                            // ContentLength below is taken from this byte array, so multi-byte
                            // characters are counted correctly.
                            var bytes = System.Text.Encoding.UTF8.GetBytes(datastring);

                            var webRequest = WebRequest.Create(URI.AbsoluteUri);
                            webRequest.Credentials = CredentialCache.DefaultCredentials;
                            ((HttpWebRequest)webRequest).UserAgent = ".NET Framework Example Client";
                            webRequest.Method = "POST";
                            webRequest.ContentLength = bytes.Length;
                            webRequest.ContentType = "application/x-www-form-urlencoded";
                            ((HttpWebRequest)webRequest).KeepAlive = false;
                            ((HttpWebRequest)webRequest).ProtocolVersion = HttpVersion.Version10;  

                            // The body must be written and the stream closed before GetResponse,
                            // which completes the request and waits for the reply.
                            Stream os = webRequest.GetRequestStream();
                            os.Write(bytes, 0, bytes.Length);
                            os.Close();

                            WebResponse wrsp = webRequest.GetResponse();
                            Stream dataStream = wrsp.GetResponseStream();
                            StreamReader reader = new StreamReader(dataStream);
                            response = reader.ReadToEnd();

                            reader.Close();
                            dataStream.Close();
                            wrsp.Close();
                        }
                        else
                        {
                            // get request response
                            using (var wc = new WebClient())
                            {
                                // With no form data the call is a GET, and the reply bytes are
                                // decoded with the WebClient's Encoding setting.
                                return wc.Encoding.GetString(wc.DownloadData(URI));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Retries once, for GET and POST alike; a failure on the retry falls
                        // through and returns the empty response.
                        if (noRetry == false && count < 1)
                        {
                            count++;
                            return postForResponse(URI, data, true, count);
                        }
                    }
                }
                else if(Common.IsLinux == true)
                {
                    // The Linux helper handles its own errors, and its result is not retried here.
                    response = postForResponseLinux(URI, data, noRetry, count);
                }
            }
            catch (Exception ex)
            {
            }
            return response;
        }

        /// <summary>
        /// Returns the body text, or an empty string on any exception. Form data goes out through
        /// UploadValues, which encodes the collection itself, and the reply is decoded as UTF-8.
        /// </summary>
        public static string postForResponseLinux(Uri URI, NameValueCollection data, bool noRetry = false, int count = 0)
        {
            try
            {
                byte[] responseBytes = null;

                if (data != null)
                {
                    using(var wc = new WebClientCustom())
                    {
                        responseBytes = wc.UploadValues(URI.AbsoluteUri, data);
                    }
                }
                else
                {
                    using (var wc = new WebClientCustom())
                    {
                        // The GET reply is decoded with the client's Encoding setting rather than
                        // UTF-8.
                        return wc.Encoding.GetString(wc.DownloadData(URI));
                    }
                }
                return System.Text.Encoding.UTF8.GetString(responseBytes);
            }
            catch (Exception ex)
            {
            }
            return string.Empty;
        }
    }
}
