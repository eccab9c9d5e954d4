/*
 * Starts asynchronous HTTP requests through WebClient: two POST overloads send either form fields
 * or a raw byte body, and a third call downloads bytes from a URL. Each call creates its own
 * client, sets UTF-8 encoding, attaches the caller's completion handler and starts the async
 * operation. No state is shared between calls. Results reach the caller only through that handler,
 * together with the optional user token.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Specialized;

namespace Cynelor {
    public class SimpleHttpRequest {
        /// <summary>
        /// The collection is sent as form fields. The handler receives the completion event with
        /// the response and the user token.
        /// </summary>
        public static void HttpPostRequest(string url, NameValueCollection valueCollection, UploadValuesCompletedEventHandler uploadValuesCompletedEventHandler, object userToken = null) {
            using (var wc = new WebClient()) {
                wc.Encoding = Encoding.UTF8;
                wc.UploadValuesCompleted += uploadValuesCompletedEventHandler;
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                wc.UploadValuesAsync(new Uri(url), "POST", valueCollection, userToken);
            }
        }

        /// <summary>
        /// Sends the bytes as the request body unchanged. The content type below is set the same
        /// way as for form posts.
        /// </summary>
        public static void HttpPostRequest(string url, byte[] data, UploadDataCompletedEventHandler uploadDataCompletedEventHandler, object userToken = null) {
            using (var wc = new WebClient()) {
                wc.Encoding = Encoding.UTF8;
                wc.UploadDataCompleted += uploadDataCompletedEventHandler;
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                wc.UploadDataAsync(new Uri(url), "POST", data, userToken);
            }
        }

        public static void DownloadData(string url, DownloadDataCompletedEventHandler downloadDataCompletedEventHandler, object userToken = null) {
            using (var wc = new WebClient()) {
                wc.Encoding = Encoding.UTF8;
                wc.DownloadDataCompleted += downloadDataCompletedEventHandler;
                wc.DownloadDataAsync(new Uri(url), userToken);
            }
        }
    }
}
