namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>
    /// Non-generic base of the connection type services. It lets callers read the descriptors
    /// without knowing the type arguments.
    /// </summary>
    public interface IBaseConnectionTypeService : IService
    {
        /// <summary>
        /// Gets the descriptors, typed as the common descriptor interface.
        /// </summary>
        IConnectionTypeDescriptor[] Descriptors { get; }
    }

    /// <summary>
    /// The interface of base connection type service.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="D"></typeparam>
    public interface IBaseConnectionTypeService<T,D> : IBaseConnectionTypeService where D : IConnectionTypeDescriptor
    {
        /// <summary>
        /// Hides the base Descriptors with a typed D array. An implementer must supply both
        /// members, usually implementing one of them explicitly. A caller going through
        /// IBaseConnectionTypeService sees only the untyped array.
        /// </summary>
        D[] Descriptors { get; }

        /// <summary>
        /// Finds the descriptor for the given connection type and sub type.
        /// </summary>
        D Find(T connectionType, string connectionSubType);
    }
}
