using System.Configuration;

namespace DBTextFinder
{
    /// <summary>
    /// The "Modules" section of the program's config: the connector modules to load.
    /// </summary>
    public class DBTFConnectors : ConfigurationSection
    {
        [ConfigurationProperty("modules")]
        public ModuleCollection Modules
        {
            get { return (ModuleCollection)base["modules"]; }
            set { base["modules"] = value; }
        }
    }

    /// <summary>
    /// The connector modules, keyed by assembly file name.
    /// </summary>
    public class ModuleCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ConnectorModule();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ConnectorModule)element).Asm.Name;
        }

        public void Add(ConnectorModule module)
        {
            BaseAdd(module);
        }
    }

    /// <summary>
    /// One connector module: its assembly and its descriptions by language.
    /// </summary>
    public class ConnectorModule : ConfigurationElement
    {
        [ConfigurationProperty("assembly")]
        public ModuleAssembly Asm
        {
            get { return (ModuleAssembly)base["assembly"]; }
            set { base["assembly"] = value; }
        }

        [ConfigurationProperty("description")]
        public DescriptionCollection Description
        {
            get { return (DescriptionCollection)base["description"]; }
        }

        /// <summary>
        /// The module as FConnectorManager lists it: its first description.
        /// </summary>
        public override string ToString()
        {
            return Description.Count > 0 ? Description[0].Name : Asm.Name;
        }
    }

    /// <summary>
    /// The descriptions of a module, one per language.
    /// </summary>
    public class DescriptionCollection : ConfigurationElementCollection
    {
        public CMAssemblyName this[int index]
        {
            get { return (CMAssemblyName)BaseGet(index); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new CMAssemblyName();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((CMAssemblyName)element).Lang;
        }

        public void Add(CMAssemblyName name)
        {
            BaseAdd(name);
        }
    }

    /// <summary>
    /// The assembly file of a module, beside the program, and whether it is loaded.
    /// </summary>
    public class ModuleAssembly : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("active", DefaultValue = true)]
        public bool Active
        {
            get { return (bool)base["active"]; }
            set { base["active"] = value; }
        }
    }

    /// <summary>
    /// A module's description in one language.
    /// </summary>
    public class CMAssemblyName : ConfigurationElement
    {
        [ConfigurationProperty("lang", IsRequired = true)]
        public string Lang
        {
            get { return (string)base["lang"]; }
            set { base["lang"] = value; }
        }

        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }
    }
}
