// Stand-in for the profile editor's model: the profile document and its XML file, the stored
// profile a module encodes, control assignments and profile strings.
namespace SaiNode.Schema.SD
{
    public static class PersistRole
    {
        public enum EnumRoleType
        {
            Switch,
            Directional,
        }
    }

    public static class Directional
    {
        public enum AxisDirection
        {
            None,
            Left,
            Right,
        }
    }
}

namespace Saitek.ProfileControl
{
    using System;
    using System.Text;
    using SaiNode.Schema.SD;

    /// <summary>
    /// Names a control of the device: HID usage page and usage (high and low 16 bits), band, and
    /// for a directional control the direction. The role only tells which of the two it is.
    /// </summary>
    public class ControlAssignment
    {
        public ControlAssignment(uint id, int band, PersistRole.EnumRoleType role, Directional.AxisDirection direction = Directional.AxisDirection.None)
        {
            this.Id = id;
            this.Band = band;
            this.Direction = direction;
        }

        public uint Id { get; private set; }

        public int Band { get; private set; }

        public Directional.AxisDirection Direction { get; private set; }
    }

    /// <summary>
    /// Profile text is UTF-16LE, two bytes a character.
    /// </summary>
    public static class ProfileStrings
    {
        /// <summary>
        /// Reads from the index up to a zero character or the end of the data.
        /// </summary>
        public static string GetString(byte[] data, int index)
        {
            int end = index;
            while (end + 1 < data.Length && (data[end] != 0 || data[end + 1] != 0))
            {
                end += 2;
            }

            return Encoding.Unicode.GetString(data, index, end - index);
        }

        /// <summary>
        /// Throws ArgumentException when the text does not fit from the index on.
        /// </summary>
        public static void SetString(byte[] data, int index, string text)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            Array.Copy(bytes, 0, data, index, bytes.Length);
        }
    }
}

namespace Saitek.ProfileControl.StoredProfiles
{
    using System.Collections.Generic;

    /// <summary>
    /// A profile as a module encodes it: one section per programmable control, and the commands
    /// that the sections name.
    /// </summary>
    public class Profile
    {
        public Profile(int sectionCount, List<Command> commands)
        {
            this.ProgrammableSections = new ProgrammableSection[sectionCount];
            for (int index = 0; index < sectionCount; index++)
            {
                this.ProgrammableSections[index] = new ProgrammableSection();
            }

            this.Commands = commands;
        }

        public ProgrammableSection[] ProgrammableSections { get; private set; }

        public List<Command> Commands { get; private set; }
    }

    public class ProgrammableSection
    {
        /// <summary>
        /// The id of the command on this control, or null.
        /// </summary>
        public string Assignment { get; set; }

        public bool IsAssigned
        {
            get { return this.Assignment != null; }
        }
    }

    public class Command
    {
        private readonly Dictionary<ActionBlock.Type, ActionBlock> blocks = new Dictionary<ActionBlock.Type, ActionBlock>();

        public Command(string id, string name, bool playBack)
        {
            this.Id = id;
            this.Name = name;
            this.PlayBack = playBack;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public bool PlayBack { get; private set; }

        /// <summary>
        /// The block of that type, or null when the command has none.
        /// </summary>
        public ActionBlock GetActionBlock(ActionBlock.Type type)
        {
            ActionBlock block;
            return this.blocks.TryGetValue(type, out block) ? block : null;
        }

        public ActionBlock AddActionBlock(ActionBlock.Type type)
        {
            this.blocks[type] = new ActionBlock();
            return this.blocks[type];
        }
    }

    public class ActionBlock
    {
        public enum Type
        {
            ButtonPress,
            ButtonRelease,
            WheelScroll,
        }

        public List<Action> Children { get; } = new List<Action>();

        public int Count
        {
            get { return this.Children.Count; }
        }
    }

    /// <summary>
    /// One event of a command: a key or button (Value 1 pressed, 0 released; a wheel gives 1 or
    /// 255), sent after Timeout milliseconds.
    /// </summary>
    public class Action
    {
        public enum EndPointType
        {
            Device,
            Client,
            Joystick,
        }

        public EndPointType EndPoint { get; set; }

        public ushort Page { get; set; }

        public ushort Usage { get; set; }

        public int Value { get; set; }

        public int Timeout { get; set; }
    }
}

namespace Saitek.ProfileEditorControl
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using SaiNode.Schema.SD;
    using Saitek.ProfileControl;
    using Saitek.ProfileControl.StoredProfiles;
    using Action = Saitek.ProfileControl.StoredProfiles.Action;

    public class ProfileHeader
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A profile document: its name, its commands, and which command each control holds. The file
    /// is XML whose root element is the module's XmlRootTag:
    /// &lt;ROOT name="..."&gt;
    ///   &lt;Command id="..." name="..." playBack="false"&gt;
    ///     &lt;ButtonPress&gt;&lt;Action endPoint="Device" page="7" usage="0xe0" value="1" timeout="0"/&gt;...&lt;/ButtonPress&gt;
    ///   &lt;/Command&gt;
    ///   &lt;Assign control="0x00090004" band="1" direction="Left" command="..."/&gt;
    /// &lt;/ROOT&gt;
    /// </summary>
    public class ProfileDoc
    {
        private readonly List<KeyValuePair<ControlAssignment, string>> assignments = new List<KeyValuePair<ControlAssignment, string>>();

        /// <summary>
        /// The document open in the editor: the one loaded last.
        /// </summary>
        public static ProfileDoc Current { get; private set; }

        public ProfileHeader CurrentProfile { get; } = new ProfileHeader();

        public List<Command> Commands { get; } = new List<Command>();

        /// <summary>
        /// Throws InvalidDataException when the root element is not rootTag.
        /// </summary>
        public static ProfileDoc Load(string path, string rootTag)
        {
            XElement root = XDocument.Load(path).Root;
            if (root.Name.LocalName != rootTag)
            {
                throw new InvalidDataException(string.Format("{0} is not a {1} profile: its root element is <{2}>.", path, rootTag, root.Name.LocalName));
            }

            ProfileDoc doc = new ProfileDoc();
            doc.CurrentProfile.Name = (string)root.Attribute("name") ?? string.Empty;
            foreach (XElement commandElement in root.Elements("Command"))
            {
                Command command = new Command((string)commandElement.Attribute("id"), (string)commandElement.Attribute("name") ?? string.Empty, (bool?)commandElement.Attribute("playBack") ?? false);
                foreach (XElement blockElement in commandElement.Elements())
                {
                    ActionBlock block = command.AddActionBlock((ActionBlock.Type)Enum.Parse(typeof(ActionBlock.Type), blockElement.Name.LocalName));
                    foreach (XElement actionElement in blockElement.Elements("Action"))
                    {
                        block.Children.Add(new Action
                        {
                            EndPoint = (Action.EndPointType)Enum.Parse(typeof(Action.EndPointType), (string)actionElement.Attribute("endPoint") ?? "Device"),
                            Page = (ushort)Number(actionElement, "page", 7),
                            Usage = (ushort)Number(actionElement, "usage", 0),
                            Value = (int)Number(actionElement, "value", 1),
                            Timeout = (int)Number(actionElement, "timeout", 0),
                        });
                    }
                }

                doc.Commands.Add(command);
            }

            foreach (XElement assignElement in root.Elements("Assign"))
            {
                Directional.AxisDirection direction = (Directional.AxisDirection)Enum.Parse(typeof(Directional.AxisDirection), (string)assignElement.Attribute("direction") ?? "None");
                ControlAssignment control = new ControlAssignment(Number(assignElement, "control", 0), (int)Number(assignElement, "band", 1), direction == Directional.AxisDirection.None ? PersistRole.EnumRoleType.Switch : PersistRole.EnumRoleType.Directional, direction);
                doc.assignments.Add(new KeyValuePair<ControlAssignment, string>(control, (string)assignElement.Attribute("command")));
            }

            ProfileDoc.Current = doc;
            return doc;
        }

        /// <summary>
        /// The id of the command that the control holds, or null.
        /// </summary>
        public string GetAssignment(ControlAssignment control)
        {
            return this.assignments
                .Where(a => a.Key.Id == control.Id && a.Key.Band == control.Band && a.Key.Direction == control.Direction)
                .Select(a => a.Value)
                .FirstOrDefault();
        }

        public void RemoveAssignments(uint id, uint band)
        {
            this.assignments.RemoveAll(a => a.Key.Id == id && a.Key.Band == band);
        }

        /// <summary>
        /// Decimal, or hexadecimal after 0x.
        /// </summary>
        private static uint Number(XElement element, string name, uint fallback)
        {
            string text = (string)element.Attribute(name);
            if (text == null)
            {
                return fallback;
            }

            return text.StartsWith("0x") ? uint.Parse(text.Substring(2), NumberStyles.HexNumber) : uint.Parse(text);
        }
    }

    public static class ProfileOperations
    {
        /// <summary>
        /// Unassigns the control (every direction of it) in the open document.
        /// </summary>
        public static void RemoveCommandFromControl(uint id, uint band)
        {
            if (ProfileDoc.Current != null)
            {
                ProfileDoc.Current.RemoveAssignments(id, band);
            }
        }
    }
}
