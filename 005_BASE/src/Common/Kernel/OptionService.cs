/*
 * Reaches the program options held by the registered IOptionService: the IOption object, its
 * OptionExtension, single settings, and loading and saving. LoadOptions and SaveOptions carry no
 * state here, so when options are read or written is up to the callers and the implementation.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.Options;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IOptionService (see ServiceContainer).
    public static class OptionService
    {
        public static IOptionService Instance => ServiceContainer.Resolve<IOptionService>();

        public static bool DisableExecuteTypingMacroBalloon
        {
            get => Instance.DisableExecuteTypingMacroBalloon;
        }

        public static OptionExtension OptionExtension
        {
            get => Instance.OptionExtension;
        }

        public static IOption Options
        {
            get => Instance.Options;
        }

        /// <summary>
        /// The getter and setter each resolve the service on their own, like every settable facade
        /// property.
        /// </summary>
        public static HostValue SelectHostByOption
        {
            get => Instance.SelectHostByOption;
            set => Instance.SelectHostByOption = value;
        }

        public static bool IsDebugLevel(DebugLevel level) => Instance.IsDebugLevel(level);

        public static void LoadOptions() => Instance.LoadOptions();

        /// <summary>
        /// forceSave defaults to false on this facade and is always forwarded.
        /// </summary>
        public static void SaveOptions(bool forceSave = false) => Instance.SaveOptions(forceSave);
    }
}
