/*
 * Uploads a file as a multipart/form-data POST and returns the response body as text. The three
 * Post overloads differ only in how the file arrives: an open file stream, a byte array wrapped in
 * a memory stream, or a path opened for shared reading. All three pass into SubmitForm, which
 * builds the text part headers, sizes the request exactly, streams the file in chunks and reads
 * the reply. Cancellation aborts the underlying web request, and the proxy comes from the global
 * ProxySettings.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Helpers
{
    internal static class MultipartPostHelper
    {
        internal static string Post(FileStream fileStream, string url, System.Collections.Specialized.NameValueCollection payload, string fileName, CancellationToken cancellationToken)
        {
            // A blank name is rejected here because, unlike the path overload, there is no path to
            // fall back on.
            if (string.IsNullOrWhiteSpace(fileName))
                throw new InvalidOperationException("file name is required");
            return SubmitForm(url, fileStream, fileName, payload, cancellationToken);
        }
        internal static string Post(byte[] uploadfileBytes, string url, System.Collections.Specialized.NameValueCollection payload, string fileName, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new InvalidOperationException("file name is required");
            using (var stream = new MemoryStream(uploadfileBytes))
            {
                return SubmitForm(url, stream, fileName, payload, cancellationToken);
            }
        }
        internal static string Post(string uploadfilePath, string url, System.Collections.Specialized.NameValueCollection payload, string orgFileName, CancellationToken cancellationToken)
        {
            // When no name is given, the whole upload path becomes the filename sent to the
            // server, after trimming and URL encoding.
            if (string.IsNullOrWhiteSpace(orgFileName))
            {
                orgFileName = uploadfilePath;
            }
            using (var fs = new FileStream(uploadfilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return SubmitForm(url, fs, orgFileName, payload, cancellationToken);
            }
        }

        private static string SubmitForm(string url, Stream stream, string fileName, System.Collections.Specialized.NameValueCollection payload, CancellationToken cancellationToken)
        {
            // Ticks in hex give a boundary that changes from call to call; the boundary text must
            // not occur inside the file bytes, or the parts would split there.
            var boundary = "----WebKitFormBoundary" + DateTime.Now.Ticks.ToString("x");
            var header = BuildHeaders(payload, fileName, boundary);
            var webrequest = CreateWebRequest(url, boundary, cancellationToken, out var registration);
            // The abort hookup is released when this upload ends, whatever the outcome.
            using var abortRegistration = registration;
            string responseMessage;

            // Build up the post message header
            var headerBytes = Encoding.UTF8.GetBytes(header);
            var footerBytes = Encoding.ASCII.GetBytes($"\r\n--{boundary}--\r\n");
            // Content-Length counts the whole stream, so the stream must sit at its start. For a
            // 10,000-byte file the length is the header bytes plus 10,000 plus the footer bytes.
            long length = headerBytes.Length + stream.Length + footerBytes.Length;

            webrequest.ContentLength = length;

            using var requestStream = webrequest.GetRequestStream();


            // Write out our post header
            requestStream.Write(headerBytes, 0, headerBytes.Length);

            // Write out the file contents
            byte[] buffer = new Byte[checked((uint)Math.Min(4096, (int)stream.Length))];
            int bytesRead = 0;
            // The buffer is the smaller of 4096 and the stream length. A 10,000-byte file goes out
            // as 4096, 4096 and 1808 bytes. An empty stream gets a zero-length buffer, whose first
            // read returns 0 at once.
            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                requestStream.Write(buffer, 0, bytesRead);

            // Write out the footer
            requestStream.Write(footerBytes, 0, footerBytes.Length);

            // Get the response
            WebResponse response = webrequest.GetResponse();
            // GetResponse throws a WebException for error status codes, so this only runs on
            // success; StreamReader decodes the body as UTF-8 unless a byte-order mark says
            // otherwise.
            Stream responseStream = response.GetResponseStream();
            using (StreamReader sr = new StreamReader(responseStream))
            {
                responseMessage = sr.ReadToEnd();
            }
            return responseMessage;
        }

        private static string BuildHeaders(System.Collections.Specialized.NameValueCollection payload, string fileName, string boundary)
        {
            var sb = new StringBuilder();

            //Add parameters
            if (payload != null)
            {
                foreach (string key in payload.Keys)
                {
                    // Each form field becomes its own part, in the collection's key order, ahead
                    // of the file part. Values are URL encoded, so a space arrives as a plus sign.
                    BuildParamHeaderEntry(key, payload.Get(key), boundary, sb);
                }
            }


            //Add file
            BuildFileUploadHeaderEntry(fileName, boundary, sb);
            return sb.ToString();
        }

        private static void BuildParamHeaderEntry(string name, string value, string boundary, StringBuilder sb)
        {
            sb.Append("--");
            sb.Append(boundary);
            sb.Append(Environment.NewLine);
            sb.Append("Content-Disposition: form-data; name=\"");
            sb.Append(name);
            sb.Append("\"");
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(System.Web.HttpUtility.UrlEncode(value));
            sb.Append(Environment.NewLine);
        }

        private static void BuildFileUploadHeaderEntry(string fileName, string boundary, StringBuilder sb)
        {
            sb.Append("--");
            sb.Append(boundary);
            sb.Append(Environment.NewLine);
            sb.Append("Content-Disposition: form-data; name=\"");
            sb.Append("file_data");
            sb.Append("\"");
            sb.Append("; filename=\"");
            // The filename is trimmed and then URL encoded, so a name like my file.exe is sent as
            // my+file.exe.
            sb.Append(System.Web.HttpUtility.UrlEncode(fileName.Trim()));
            sb.Append("\"");
            sb.Append(Environment.NewLine);
            sb.Append("Content-Type: application/octet-stream");
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
        }


        private static HttpWebRequest CreateWebRequest(string url, string boundary, CancellationToken cancellationToken, out CancellationTokenRegistration registration)
        {

            var webrequest = (HttpWebRequest)WebRequest.Create(url);

            if (ProxySettings.Proxy != null)
            {
                webrequest.Proxy = ProxySettings.Proxy;
            }

            // Aborting on cancellation makes a blocked GetRequestStream, write or GetResponse fail
            // with a WebException; SubmitForm disposes this registration when it returns.
            registration = cancellationToken.Register(() =>
            {
                webrequest.Abort();
            });
            // 300,000 ms is five minutes, covering the wait for the request stream and for the
            // response.
            webrequest.Timeout = 300000;
            webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
            webrequest.Method = "POST";
            return webrequest;
        }
    }
}
