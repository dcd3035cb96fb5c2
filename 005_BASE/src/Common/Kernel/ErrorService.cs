/*
 * Hands exceptions to the registered IErrorService. HandleError's boolean and IsException's match
 * both come from that implementation.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;
    using Managers;
    using System;

    // Static access to the registered IErrorService (see ServiceContainer).
    public static class ErrorService
    {
        public static IErrorService Instance => ServiceContainer.Resolve<IErrorService>();

        public static bool HandleError(Exception exception) => Instance.HandleError(exception);

        /// <summary>
        /// T and the messages are forwarded as given. With no messages, C# params passes an empty
        /// array, not null.
        /// </summary>
        public static bool IsException<T>(Exception exception, params string[] messages) where T : Exception => Instance.IsException<T>(exception, messages);
    }
}
