/*
 * Contract for reacting to a failed send, given any response received.
 */
using System;
using System.Net.Http;

namespace HttpClientLite.Handlers.interfaces
{
    public interface  IHttpManagerExceptionHandler
    {
        void Handle(Exception exception, HttpResponseMessage responseMessage);
    }
}
