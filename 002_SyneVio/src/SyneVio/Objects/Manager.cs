using agsXMPP.Xml.Dom;

namespace SyneVio.Objects
{
	/// <summary>
	/// XML element holding a settings collection; its namespace is "PRINONIA:" followed by the
	/// collection tag name. The item tag name and the settings manager are not used by the code
	/// shown.
	/// </summary>
	public class Manager : Element
	{
        private SettingsManager Settings;
		public Manager(SettingsManager settings, string collectiontagname, string itemtagname)
		{
            Settings = settings;
			TagName = collectiontagname;
			Namespace = "PRINONIA:" + collectiontagname;
		}
        public void Add(Element element)
		{
            AddChild(element);
		}
	}

    public class VariableManager : Manager
    {
        public VariableManager(SettingsManager settings, string collectiontagname, string itemtagname) : base(settings, collectiontagname, itemtagname)
        {

        }

        /// <summary>
        /// Only children whose runtime type is exactly Variable are considered; subclasses are
        /// skipped.
        /// </summary>
        public Variable Get(string name)
        {
			if (ChildNodes.Count > 0)
			{
				for (int i = 0; i < ChildNodes.Count; i++)
				{
					if (ChildNodes.Item(i).GetType() == typeof(Variable))
					{
                        Variable variable = (Variable)ChildNodes.Item(i);
						if (variable.Name == name)
						{
                            //found it, ok lets continue processing this values updates
                            return variable;
						}
					}
				}
			}
            //create new variable and return that
            Variable newVariable = new Variable();
            newVariable.Name = name;
            this.ChildNodes.Add(newVariable);
            newVariable.Value = "";
            return newVariable;
		}
    }
}
