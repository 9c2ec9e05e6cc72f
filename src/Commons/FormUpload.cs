using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Messenger.Commons
{
    /// <summary>
    /// Posts a multipart/form-data body built from a dictionary: a FileParameter value becomes a
    /// file part (application/octet-stream), any other value is sent as its ToString() text.
    /// </summary>
    public static class FormUpload
    {
        private static readonly Encoding Utf8 = Encoding.UTF8;

        /// <summary>
        /// The second argument is sent as the User-Agent header (the content type is always
        /// multipart/form-data with a fresh boundary). The response is returned unread; a non-2xx
        /// status throws WebException, as HttpWebRequest does.
        /// </summary>
        public static HttpWebResponse MultipartFormDataPost(string postUrl, string userAgent, Dictionary<string, object> postParameters)
        {
            string boundary = string.Format("----------{0:N}", Guid.NewGuid());
            byte[] formData = GetMultipartFormData(postParameters, boundary);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(postUrl);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.UserAgent = userAgent;
            request.ContentLength = formData.Length;

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(formData, 0, formData.Length);
            }

            return (HttpWebResponse)request.GetResponse();
        }

        private static byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary)
        {
            using (MemoryStream formDataStream = new MemoryStream())
            {
                bool needsCrlf = false;

                foreach (KeyValuePair<string, object> param in postParameters)
                {
                    // Every part after the first starts on a new line.
                    if (needsCrlf)
                    {
                        Write(formDataStream, "\r\n");
                    }
                    needsCrlf = true;

                    FileParameter file = param.Value as FileParameter;
                    if (file != null)
                    {
                        Write(formDataStream, string.Format(
                            "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
                            boundary, param.Key, file.FileName ?? param.Key));
                        formDataStream.Write(file.File, 0, file.File.Length);
                    }
                    else
                    {
                        Write(formDataStream, string.Format(
                            "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                            boundary, param.Key, param.Value));
                    }
                }

                Write(formDataStream, "\r\n--" + boundary + "--\r\n");
                return formDataStream.ToArray();
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Utf8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace Messenger
{
    /// <summary>
    /// A file's bytes and name: a file part for FormUpload, and the result of an attachment
    /// download. It lives in namespace Messenger so that, inside Messenger.* code, it is chosen
    /// over RestSharp.FileParameter.
    /// </summary>
    public class FileParameter
    {
        public byte[] File { get; set; }
        public string FileName { get; set; }

        public FileParameter(byte[] file, string fileName)
        {
            File = file;
            FileName = fileName;
        }
    }
}
