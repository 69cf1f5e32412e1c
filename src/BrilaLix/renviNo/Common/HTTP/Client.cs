/*
 * Sends form-urlencoded POST requests through WebRequest and returns the response body as text,
 * optionally gzip-compressing the request body first. Every exception is logged through
 * Logger.Error and turned into a null return, from building the fields to reading the reply, so
 * callers check for null rather than catch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace BrilaLix.renviNo.Common.HTTP
{
    public static class Client
    {
        /// <summary>
        /// Posts data form-urlencoded and returns the response body; any failure is logged and
        /// gives null.
        /// </summary>
        public static string Post(string url, Dictionary<string, string> data, Dictionary<string, string> headers, bool gzip, string vmName)
        {
            try
            {
                var fields = new List<string>();
                foreach (var field in data)
                {
                    // Both key and value are escaped, so a value such as "a b&c" goes as
                    // "a%20b%26c" and cannot split into extra fields.
                    fields.Add(Uri.EscapeDataString(field.Key) + "=" + Uri.EscapeDataString(field.Value));
                }
                // An empty dictionary gives an empty body, which is still written. A null
                // dictionary throws in the loop above and ends in the null return.
                var body = Encoding.UTF8.GetBytes(String.Join("&", fields));

                var request = WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        request.Headers[header.Key] = header.Value;
                    }
                }
                // This is set after the caller's headers, so it overwrites any vmname entry the
                // caller supplied.
                request.Headers["vmname"] = vmName;
                if (gzip)
                {
                    request.Headers[HttpRequestHeader.ContentEncoding] = "gzip";
                    var packed = new MemoryStream();
                    // The GZipStream must be disposed before ToArray so that its final block and
                    // footer reach the MemoryStream. ToArray still works after that dispose closes
                    // the MemoryStream.
                    using (var zip = new GZipStream(packed, CompressionMode.Compress))
                    {
                        zip.Write(body, 0, body.Length);
                    }
                    body = packed.ToArray();
                }
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                // GetResponse throws WebException for error statuses such as 404 or 500, so those
                // replies also come back as null rather than as their body.
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("Error Occured, Err: {0}", e.ToString()));
                return null;
            }
        }
    }
}
