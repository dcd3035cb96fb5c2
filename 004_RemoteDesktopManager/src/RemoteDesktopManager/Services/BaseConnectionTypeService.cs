namespace Daldevel.RemoteDesktopManager.Services
{
    using System.Linq;
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>
    /// Base of the services over one kind of type descriptors (<typeparamref name="T"/> the kind's type enum,
    /// <typeparamref name="D"/> its descriptor class) and of an entry's host and credentials for that kind.
    /// </summary>
    public abstract class BaseConnectionTypeService<T, D> : IBaseConnectionTypeService<T, D> where D : IConnectionTypeDescriptor
    {
        public abstract IConnectionTypeDescriptor[] Descriptors { get; }

        public abstract string ServiceName { get; }

        D[] IBaseConnectionTypeService<T, D>.Descriptors => this.Descriptors.OfType<D>().ToArray();

        public abstract D Find(T connectionType, string connectionSubType);

        public abstract string GetHost(Connection connection);

        public abstract string GetHostDomain(Connection connection, bool resolving = true);

        public abstract string GetHostPassword(Connection connection, bool resolving = true);

        public abstract string GetHostUserName(Connection connection, bool resolving = true);

        public abstract string GetHostWithPort(Connection connection);
    }
}
