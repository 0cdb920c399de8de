/*
 * Builds an independent copy of an HTTP request, with its body buffered in memory. The original is
 * read but not changed. The copy carries the method, URI, version, options, request headers and
 * content headers.
 */
using System;
using System.Net.Http;
using System.IO;
using System.Threading.Tasks;

namespace HttpClientLite
{
    public class HttpHelper
    {
        public static async Task<HttpRequestMessage> CloneAsync(HttpRequestMessage req)
        {
            var clone = new HttpRequestMessage(req.Method, req.RequestUri);

            var ms = new MemoryStream();
            if (req.Content != null)
            {
                // The whole body is read into memory here, so a large body is held in full for as
                // long as the copy lives.
                await req.Content.CopyToAsync(ms).ConfigureAwait(false);
                // Rewind the buffer so the new StreamContent reads from the start. Without this,
                // the copy's body would be empty.
                ms.Position = 0;
                clone.Content = new StreamContent(ms);
                foreach (var header in req.Content.Headers)
                {
                    clone.Content.Headers.Add(header.Key, header.Value);
                }
            }

            clone.Version = req.Version;
            foreach (var options in req.Options)
            {
                // Each option is set again under a key typed as object, so every value fits
                // whatever key type it first had.
                clone.Options.Set(new HttpRequestOptionsKey<object>(options.Key), options.Value);
            }
            foreach (var header in req.Headers)
            {
                // Headers are added without format checks, and the result is discarded, so a
                // header that cannot be added is dropped silently. Content headers above use Add,
                // which does validate.
                _ = clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return clone;
        }
    }

}
