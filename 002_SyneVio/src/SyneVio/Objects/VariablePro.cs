namespace SyneVio.Objects
{
    /// <summary>
    /// Where a setting is stored: the machine-wide store, the user's own store, or the service.
    /// </summary>
    public enum Location
    {
        LocalGlobal,
        LocalUser,
        Service
    }

    /// <summary>
    /// One user setting. A dropdown value "current,option1,option2" keeps "current" as the value
    /// and the rest as the choices.
    /// </summary>
    public class VariablePro
    {
        private string value;
        private string choices;

        public Location Location;
        public string SaveName;
        public bool UserEditable;
        public string DisplayName;
        public string ToolTip;
        /// <summary>
        /// Whether a stored value was found when the setting was loaded.
        /// </summary>
        public bool IsSet;

        /// <summary>
        /// Set when Value is given a different value, cleared by SaveChanges.
        /// </summary>
        public bool HasChanged { get; private set; }

        public string Value
        {
            get { return value; }
            set
            {
                string current = value;
                if (current != null && current.Contains(","))
                {
                    choices = current.Substring(current.IndexOf(",") + 1);
                    current = current.Substring(0, current.IndexOf(","));
                }
                if (current != this.value)
                {
                    this.value = current;
                    HasChanged = true;
                }
            }
        }

        /// <summary>
        /// Writes the value to the store its Location names.
        /// </summary>
        public void SaveChanges()
        {
            switch (Location)
            {
                case Location.LocalUser:
                    Statics.Data.SaveSetting(this);
                    break;
                case Location.LocalGlobal:
                    Statics.DataGlobal.SaveSetting("prinonia", this);
                    break;
                case Location.Service:
                    PRINONIAService.ServiceStatics.Data.SaveSetting("prinonia", this);
                    break;
            }
            HasChanged = false;
        }
    }
}
