/*
 * Sends an HTTP GET with fixed browser-like headers and reads the whole body as text into the ref
 * argument. On success it returns the status converted to a string; on failure it returns the
 * exception message, so callers never receive an exception.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

public class HTTPUtils
{
    public static string GetRequest(string url, ref string response)
    {
        return GetRequest(url, false, 0, ref response);
    }

    public static string GetRequest(string url, bool encoding, int chunkSize, ref string response)
    {
        // response is cleared first, so a request that fails before any reading leaves it empty.
        response = "";
        HttpWebResponse resp = null;
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Accept = "*/*";
            request.Headers.Add("Accept-Language", "ru");
            request.Headers.Add("UA-CPU", "x86");
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.04506.30; InfoPath.1; .NET CLR 3.0.04506.648)";
            request.KeepAlive = true;
            resp = (HttpWebResponse)request.GetResponse();
            Stream stream = resp.GetResponseStream();
            StreamReader sr = null;
            // Without the encoding flag, StreamReader picks its default of UTF-8 with
            // byte-order-mark detection. With the flag, the charset named in the response headers
            // is used.
            if (!encoding)
            {
                sr = new StreamReader(stream);
            }
            else
            {
                sr = new StreamReader(stream, Encoding.GetEncoding(resp.CharacterSet));
            }
            if (chunkSize <= 0)
            {
                response = sr.ReadToEnd();
            }
            else
            {
                response = "";
                // Each block is read into a fresh buffer and appended, and ReadBlock returns 0
                // only at the end. Example: a chunkSize of 1024 on 2500 characters reads 1024,
                // 1024 and 452, then 0.
                char[] chunk = new char[chunkSize];
                int readed = sr.ReadBlock(chunk, 0, chunkSize);
                // A failure while reading blocks is swallowed, so whatever text was read before it
                // stays in response.
                try
                {
                    while (readed > 0)
                    {
                        response += new string(chunk, 0, readed);
                        chunk = new char[chunkSize];
                        readed = sr.ReadBlock(chunk, 0, chunkSize);
                    }
                }
                catch (Exception)
                {
                }
            }
            sr.Close();
            resp.Close();
            return resp.StatusCode.ToString();
        }
        catch (Exception ex)
        {
            // Any failure, including a malformed URL and HTTP error statuses raised by
            // GetResponse, returns the message instead of a status code.
            if (resp != null)
                resp.Close();
            return ex.Message;
        }
    }
}
