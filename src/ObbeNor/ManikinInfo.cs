/*
 * An immutable list item for one manikin. It holds the name, family type, source object,
 * description and an enabled flag, and it exposes display text and a tooltip. Running its command
 * raises SelectManikinInfoEvent with the item itself.
 */
using System.Windows.Input;

namespace ObbeNor
{
    internal class ManikinInfo
    {
        string name;
        ManikinFamilyType type;
        string description;
        private object source;
        private bool enabled;

        public ManikinInfo(string name, ManikinFamilyType type, object source, string description, bool enabled)
        {
            this.name = name;
            this.type = type;
            this.source = source;
            this.description = description;
            this.enabled = enabled;
        }

        public ManikinFamilyType Type => type;
        public string Name => name;
        public object Source => source;
        public string Description => description;

        /// <summary>
        /// Example: a type whose translated description is "Adult" with description "Room 2" gives
        /// "Adult, Room 2".
        /// </summary>
        public string ExtraInfo => $"{Tools.GetDescription(type)}, {description}";

        public string ToolTip => IsEnabled ? Localization.Translate("Click to connect.") : Localization.Translate("You must first disconnect the current user in order to connect.");

        public bool IsEnabled => enabled;

        public event System.Action<ManikinInfo> SelectManikinInfoEvent;
        private void SelectManikinInfo()
        {
            SelectManikinInfoEvent?.Invoke(this);
        }

        /// <summary>
        /// Each read builds a new command. Executing it raises SelectManikinInfoEvent, and nothing
        /// happens when no handler is attached.
        /// </summary>
        public ICommand SelectManikinInfoCommand => new DelegateCommand(o => { SelectManikinInfo(); }, null);
    }
}
