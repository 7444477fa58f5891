/*
 * Builds a multipart/form-data body in memory from named parameters and posts it in a single
 * HttpWebRequest. MultipartFormPost makes a fresh boundary and gets the finished body from
 * multipartBody. It then sets the matching Content-Type and exact length before writing, and
 * returns the response unread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Posts a multipart/form-data body: each FileParameter becomes a file part, any other value a
    /// plain field holding its text.
    /// </summary>
    public static class FormUpload
    {
        public class FileParameter
        {
            public byte[] File;
            public string FileName;
            public string ContentType;

            public FileParameter(byte[] file, string filename, string contenttype)
            {
                File = file;
                FileName = filename;
                ContentType = contenttype;
            }
        }

        public static HttpWebResponse MultipartFormPost(string postUrl, string userAgent, Dictionary<string, object> postParameters)
        {
            // A GUID in "N" form is 32 hex digits, so this boundary is unlikely to occur inside
            // any part's content.
            string boundary = "----------" + Guid.NewGuid().ToString("N");
            byte[] body = multipartBody(postParameters, boundary);

            var request = (HttpWebRequest)WebRequest.Create(postUrl);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.UserAgent = userAgent;
            request.ContentLength = body.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }
            // GetResponse throws WebException on error statuses; the caller owns the returned
            // response and should dispose it.
            return (HttpWebResponse)request.GetResponse();
        }

        private static byte[] multipartBody(Dictionary<string, object> postParameters, string boundary)
        {
            var stream = new MemoryStream();
            foreach (var param in postParameters)
            {
                var file = param.Value as FileParameter;
                // A file part falls back to the key as its file name and to
                // application/octet-stream as its type. A plain field writes param.Value's text
                // straight after the blank line, and a null value gives an empty field.
                string header = file != null
                    ? string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n",
                        boundary, param.Key, file.FileName ?? param.Key, file.ContentType ?? "application/octet-stream")
                    : string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}", boundary, param.Key, param.Value);
                byte[] headerBytes = Encoding.UTF8.GetBytes(header);
                stream.Write(headerBytes, 0, headerBytes.Length);
                if (file != null)
                {
                    stream.Write(file.File, 0, file.File.Length);
                }
                // Each part ends with CRLF, so the next boundary line starts on its own line.
                stream.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            // The closing boundary carries two trailing dashes, which mark the end of the
            // multipart body.
            byte[] footer = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
            stream.Write(footer, 0, footer.Length);
            return stream.ToArray();
        }
    }
}
