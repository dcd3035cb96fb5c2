// Stands in for the PasswordManagerAccess library (not served by NuGet): its common part (exceptions and the Duo
// two-factor types shared by the vault clients). Only the members the program calls. The vault services themselves
// (LastPass, Dashlane, 1Password, ...) cannot be reached from this build: their Open calls fail with
// ServiceUnavailableException, they never answer with made-up data.
using System;

// The library's root namespace and the ones the program imports without using a type of them.
namespace PasswordManagerAccess
{
}

namespace PasswordManagerAccess.Duo
{
}

namespace PasswordManagerAccess.RoboForm
{
}

namespace PasswordManagerAccess.RoboForm.Model
{
}

namespace PasswordManagerAccess.DashlaneV3.Model
{
}

namespace PasswordManagerAccess.Common
{
    public class BaseException : Exception
    {
        public BaseException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>The user cancelled a two-factor step.</summary>
    public class CanceledMultiFactorException : BaseException
    {
        public CanceledMultiFactorException(string message) : base(message)
        {
        }
    }

    /// <summary>The vault's online service cannot be reached from this build.</summary>
    public class ServiceUnavailableException : BaseException
    {
        public ServiceUnavailableException(string service)
            : base(service + " service not available: this build has no connection to it")
        {
            this.Service = service;
        }

        public string Service { get; }
    }

    public enum DuoFactor
    {
        Push,
        Call,
        Passcode,
        SendPasscodesBySms,
    }

    public enum DuoStatus
    {
        Success,
        Error,
        Info,
    }

    public class DuoDevice
    {
        public DuoDevice(string id, string name, DuoFactor[] factors)
        {
            this.Id = id;
            this.Name = name;
            this.Factors = factors ?? new DuoFactor[0];
        }

        public string Id { get; }

        public string Name { get; }

        public DuoFactor[] Factors { get; }

        public override string ToString() => this.Name;
    }

    public class DuoChoice
    {
        public DuoChoice(DuoDevice device, DuoFactor factor, bool rememberMe)
        {
            this.Device = device;
            this.Factor = factor;
            this.RememberMe = rememberMe;
        }

        public DuoDevice Device { get; }

        public DuoFactor Factor { get; }

        public bool RememberMe { get; }
    }

    /// <summary>What a vault client asks the user during a Duo two-factor login.</summary>
    public interface IDuoUi
    {
        DuoChoice ChooseDuoFactor(DuoDevice[] devices);

        string ProvideDuoPasscode(DuoDevice device);

        void UpdateDuoStatus(DuoStatus status, string text);
    }
}
