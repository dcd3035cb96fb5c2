using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ExceptionExtensions
    {
        /// <summary>True when the error, or one it wraps, is a <typeparamref name="T"/> (see <see cref="ErrorManager.IsException{T}"/>).</summary>
        public static bool IsException<T>(this Exception exception, params string[] messages) where T : Exception
        {
            return ErrorManager.IsException<T>(exception, messages);
        }
    }
}
