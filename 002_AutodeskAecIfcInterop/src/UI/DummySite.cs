using System;
using System.ComponentModel;

namespace Autodesk.Aec.Ifc.Interop.UI
{
    /// <summary>
    /// Site of a control outside any designer: it only hands out the services of its provider
    /// (e.g. a PropertyValueUIService to a property grid).
    /// </summary>
    public class DummySite : ISite
    {
        private IComponent m_component;
        private IServiceProvider m_serviceProvider;
        private string m_name;

        public DummySite(IComponent component, IServiceProvider serviceProvider)
        {
            m_component = component;
            m_serviceProvider = serviceProvider;
        }

        public IComponent Component
        {
            get { return m_component; }
        }

        public IContainer Container
        {
            get { return null; }
        }

        public bool DesignMode
        {
            get { return false; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public object GetService(Type serviceType)
        {
            return (m_serviceProvider == null) ? null : m_serviceProvider.GetService(serviceType);
        }
    }
}
