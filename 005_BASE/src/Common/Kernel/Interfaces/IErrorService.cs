/*
 * Contract behind the ErrorService facade. T is constrained to Exception types.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Managers;
    using System;

    public interface IErrorService : IService
    {
        bool HandleError(Exception exception);
        bool IsException<T>(Exception exception, params string[] messages) where T : Exception;
    }
}
