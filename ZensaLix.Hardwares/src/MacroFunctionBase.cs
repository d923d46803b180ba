/*
 * Keeps a two-way map between macro names and numbered device slots for a HID device, and keeps
 * that map in step with messages. The constructor loads the map synchronously through the derived
 * class's LoadMapping. It then listens on its own channel for save requests and binding-list
 * queries, and asks for the macro service channel, whose delete notices arrive later and remove
 * matching entries. Derived classes supply the slot count, the device-side save and delete, and
 * the binding list. The base class allocates slots, keeps both dictionaries in step and answers
 * lookups, and two static tables map key codes to byte codes.
 */
namespace ZensaLix.Hardwares
{
    using JalnovexCore.DataStruct;
    using JalnovexCore.Enum;
    using JalnovexCore.Interface;
    using JalnovexCore.Message;
    using JalnovexCore.Message.Macro;
    using JalnovexCore.Models;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public abstract class MacroFunctionBase
    {
        /// <summary>
        /// Built in Initialize and used to ask for the macro service channel; its MessageService is
        /// the one passed to the constructor.
        /// </summary>
        private IServiceChannelGetter serviceChannelGetter;
        /// <summary>
        /// Stays null until the macro service answers, so delete notices are only seen after that
        /// asynchronous reply.
        /// </summary>
        private IMessageChannel macroManager;

        #region Properties

        public Guid Guid { get; }

        protected IMessageService MessageService { get; private set; }

        protected IMessageChannel MessageChannel { get; private set; }

        protected IHidDevice HidDevice { get; private set; }

        /// <summary>
        /// Highest slot number CreateMacro will hand out; slots run from 1 up to this value.
        /// </summary>
        protected abstract byte UserMacroCount { get; }

        /// <summary>
        /// Slot-to-name side of the map; MacroIndexsMapping holds the same pairs reversed, and
        /// every add or remove in this class touches both so they stay inverse.
        /// </summary>
        protected Dictionary<byte, String> MacroNamesMapping { get; private set; }

        protected Dictionary<String, byte> MacroIndexsMapping { get; private set; }

        public abstract Boolean IsMacro { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// A null service or device, or an empty Guid, throws ArgumentNullException before anything
        /// is loaded.
        /// </summary>
        public MacroFunctionBase(IMessageService messageService, IHidDevice hidDevice, Guid guid)
        {
            MessageService = messageService ?? throw new ArgumentNullException(nameof(messageService));
            HidDevice = hidDevice ?? throw new ArgumentNullException(nameof(hidDevice));
            Guid = guid != Guid.Empty ? guid : throw new ArgumentNullException(nameof(guid));

            // Initialize calls the abstract LoadMapping, so overrides run before the derived
            // constructor body and can't rely on fields that body sets.
            this.Initialize();
        }

        private void Initialize()
        {
            var task = Task.Run(() =>
            {
                this.LoadMacroNameIndexMapping();
            });

            // Must complete task synchronously, otherwise ContainsName() may return false and cause fatal error.
            task.Wait();

            // Listeners are attached only after the map is loaded, so the first SaveToDevice or
            // binding-list request already sees it.
            MessageChannel = MessageService.GetMessageChannelSync(Guid);
            this.MessageChannel.Listen<SaveToDevice>(this.OnSaveToDevice);
            this.MessageChannel.Listen<RequestProperty<Dictionary<string, byte>>>(OnRequestMacroBindingListProperty);

            serviceChannelGetter = new ServiceChannelGetter(this.MessageService);
            serviceChannelGetter.ResponseServiceChannel += ServiceChannelGetter_ResponseServiceChannel;
            // The reply comes back through the handler below, which may run later and on another
            // thread.
            serviceChannelGetter.RequestServiceChannel(ChannelTypeEnum.Macro);
        }

        /// <summary>
        /// Being async void, an exception thrown here reaches no caller. Channel types other than
        /// Macro are ignored.
        /// </summary>
        private async void ServiceChannelGetter_ResponseServiceChannel(ChannelTypeEnum channelType, Guid serviceGuid)
        {
            switch (channelType)
            {
                case ChannelTypeEnum.Macro:
                    macroManager = await serviceChannelGetter.MessageService.GetMessageChannelAsync(serviceGuid);
                    macroManager.Listen<MacroMessage>(OnMacroMessage);
                    break;
            }
        }

        /// <summary>
        /// Only Delete notices act. Keys are compared with NUL characters removed, so a stored key
        /// "Mac1\0" matches message.Name "Mac1", and the name must also appear in the derived
        /// binding list. The loop runs over a ToList snapshot because entries are removed from
        /// MacroIndexsMapping inside it.
        /// </summary>
        private void OnMacroMessage(MacroMessage message)
        {
            if (message.ModelMessageType == ModelMessageTypeEnum.Delete)
            {
                var macroBindingList = this.GetMacroBindingList();
                var macroIndexMappings = this.MacroIndexsMapping.ToList();

                foreach (var pair in macroIndexMappings)
                {
                    var macroName = pair.Key.Replace("\0", String.Empty);

                    if (macroBindingList.ContainsKey(macroName) && macroName == message.Name)
                    {
                        // Unlike DeleteMacro, both mappings are cleared whatever DoDeleteMacro
                        // returns, and the removal uses the stored, unstripped key.
                        this.DoDeleteMacro(pair.Value);
                        this.MacroIndexsMapping.Remove(pair.Key);
                        this.MacroNamesMapping.Remove(pair.Value);

                        var p = new RequestProperty<Dictionary<string, byte>>()
                        {
                            Sender = this.Guid,
                            RequestGuid = message.RequestGuid,
                            PropertyName = "MacroBindingList",
                        };

                        // Sends the updated binding list on MessageChannel under the notice's
                        // RequestGuid, through the same handler that answers outside requests.
                        OnRequestMacroBindingListProperty(p);
                    }
                }
            }
        }

        /// <summary>
        /// Answers only requests named "MacroBindingList"; other property names get no reply. The
        /// value is whatever GetMacroBindingList returns at that moment.
        /// </summary>
        private void OnRequestMacroBindingListProperty(RequestProperty<Dictionary<string, byte>> message)
        {
            if (message.PropertyName == "MacroBindingList")
            {
                Dictionary<String, byte> macroBindingList = this.GetMacroBindingList();
                Boolean isMacro = this.IsMacro;
                IMessageChannel messageChannel = this.MessageChannel;

                ResponseProperty<Dictionary<string, byte>> responseProperty = new ResponseProperty<Dictionary<String, byte>>()
                {
                    Sender = Guid,
                    RequestGuid = message.RequestGuid,
                    PropertyName = "MacroBindingList",
                    Value = macroBindingList
                };

                messageChannel.Send(responseProperty);
            }
        }

        /// <summary>
        /// Saving is left entirely to the derived SaveMacro, and its Boolean result is dropped
        /// here.
        /// </summary>
        private void OnSaveToDevice(SaveToDevice message)
        {
            this.SaveMacro(message.Name, message.MacroActionModels);
        }

        /// <summary>
        /// Builds fresh dictionaries and assigns them only after LoadMapping returns, so if
        /// LoadMapping throws, the properties keep their earlier values (null on the first load).
        /// </summary>
        protected void LoadMacroNameIndexMapping()
        {
            Dictionary<byte, string> macroNamesMapping = new Dictionary<byte, string>();
            Dictionary<string, byte> macroIndexsMapping = new Dictionary<string, byte>();

            this.LoadMapping(macroNamesMapping, macroIndexsMapping);

            MacroNamesMapping = macroNamesMapping;
            MacroIndexsMapping = macroIndexsMapping;
        }

        protected abstract Dictionary<String, byte> GetMacroBindingList();

        /// <summary>
        /// Overrides must fill both dictionaries as inverses of each other; nothing here checks
        /// that.
        /// </summary>
        protected abstract void LoadMapping(Dictionary<byte, string> macroNamesMapping, Dictionary<String, byte> macroIndexsMapping);
      
        /// <summary>
        /// Returns false for an unknown name or when the device delete fails, and in the failure
        /// case the name stays mapped. The lookup is exact, with no NUL stripping.
        /// </summary>
        public bool DeleteMacro(String name)
        {
            if (this.ContainsName(name))
            {
                byte macroIndex = this.MacroIndexsMapping[name];

                if (DoDeleteMacro(macroIndex))
                {
                    this.MacroIndexsMapping.Remove(name);
                    this.MacroNamesMapping.Remove(macroIndex);

                    return true;
                }
            }

            return false;
        }

        public void ClearMacro()
        {
            // Keys are copied first because DeleteMacro removes from MacroIndexsMapping, and
            // changing a Dictionary while enumerating it throws InvalidOperationException. Names
            // whose device delete fails are left in place.
            String[] names = MacroIndexsMapping.Keys.ToArray();

            foreach (String name in names)
            {
                this.DeleteMacro(name);
            }
        }

        public abstract Boolean SaveMacro(string name, List<MacroAction> actions);

        protected abstract Boolean DoDeleteMacro(byte macroIndex);

        public bool ContainsName(String name)
        {
            return this.MacroIndexsMapping.ContainsKey(name);
        }

        /// <summary>
        /// Takes the lowest free slot from 1 up to UserMacroCount and records it in both maps; with
        /// UserMacroCount 3 and slots 1 and 2 taken, it returns 3. It returns 0 when every slot is
        /// used, and also when the name already exists rather than giving that name's slot.
        /// </summary>
        protected byte CreateMacro(String name)
        {
            if (!this.ContainsName(name))
            {
                for (byte index = 1; index <= this.UserMacroCount; index++)
                {
                    if (!this.MacroNamesMapping.ContainsKey(index))
                    {
                        this.MacroNamesMapping.Add(index, name);
                        this.MacroIndexsMapping.Add(name, index);

                        return index;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// 0 means not found, since CreateMacro never hands out slot 0.
        /// </summary>
        public byte GetMacroIndex(String name)
        {
            if (this.MacroIndexsMapping.ContainsKey(name))
            {
                return this.MacroIndexsMapping[name];
            }

            return 0;
        }

        /// <summary>
        /// Returns the name with NUL characters removed, so a stored "Fire\0\0" comes back as
        /// "Fire"; an unused slot gives String.Empty.
        /// </summary>
        public String GetMacroName(byte index)
        {
            if (this.MacroNamesMapping.ContainsKey(index))
            {
                IDictionaryEnumerator enu = this.MacroNamesMapping.GetEnumerator();

                while (enu.MoveNext())
                {
                    if (index == (byte)enu.Key)
                    {
                        return enu.Value.ToString().Replace("\0", String.Empty);
                    }
                }

                return this.MacroNamesMapping[index];
            }

            return String.Empty;
        }

        /// <summary>
        /// The report is passed by ref, so HidDevice.SetAndGetFeature can overwrite the caller's
        /// variable; timeSpan is handed on unchanged.
        /// </summary>
        protected Boolean ExecuteReport<T>(ref T report, int timeSpan)
        {
            return this.HidDevice.SetAndGetFeature(ref report, timeSpan);
        }
        #endregion Methods

        /// <summary>
        /// Each byte key maps to one byte code; the two Pause entries both map to 0x48, so a
        /// reverse lookup is not unique.
        /// </summary>
        public static Dictionary<byte, byte> ScanCodeToVirtualKeyCode { get; } = new Dictionary<byte, byte>()
        {
            //** A
            {0x1e, 0x04 },
            //** B
            {0x30, 0x05 },
            //** C
            {0x2e, 0x06 },
            //** D
            {0x20, 0x07 },
            //** E
            {0x12, 0x08 },
            //** F
            {0x21, 0x09 },
            //** G
            {0x22, 0x0A },
            //** H
            {0x23, 0x0B },
            //** I
            {0x17, 0x0C },
            //** J
            {0x24, 0x0D },
            //** K
            {0x25, 0x0E },
            //** L
            {0x26, 0x0F },
            //** M
            {0x32, 0x10 },
            //** N
            {0x31, 0x11 },
            //** O
            {0x18, 0x12 },
            //** P
            {0x19, 0x13 },
            //** Q
            {0x10, 0x14 },
            //** R
            {0x13, 0x15 },
            //** S
            {0x1f, 0x16 },
            //** T
            {0x14, 0x17 },
            //** U
            {0x16, 0x18 },
            //** V
            {0x2f, 0x19 },
            //** W
            {0x11, 0x1A },
            //** X
            {0x2d, 0x1B },
            //** Y
            {0x15, 0x1C },
            //** Z
            {0x2c, 0x1D },
            //** 1
            {0x02, 0x1E },
            //** 2
            {0x03, 0x1F },
            //** 3
            {0x04, 0x20 },
            //** 4
            {0x05, 0x21 },
            //** 5
            {0x06, 0x22 },
            //** 6
            {0x07, 0x23 },
            //** 7
            {0x08, 0x24 },
            //** 8
            {0x09, 0x25 },
            //** 9
            {0x0A, 0x26 },
            //** 0
            {0x0B, 0x27 },
            //** Enter
            {0x1C, 0x28 },
            //** Esc
            {0x01, 0x29 },
            //** Backspace
            {0x0E, 0x2A },
            //** Tab
            {0x0F, 0x2B },
            //** Space
            {0x39, 0x2C },
            //** ‑ _ minus-underscore
            {0x0C, 0x2D },
            //** = + equal-plus
            {0x0D, 0x2E },
            //** [ { bracket-left-brace
            {0x1A, 0x2F },
            //** ] } bracket-right-brace
            {0x1B, 0x30 },
            //** \ | backslash-bar
            {0x2B, 0x31 },
            //** ; : semicolon-colon
            {0x27, 0x33 },
            //** ‘ “ quote-double quote
            {0x28, 0x34 },
            //** ·~ tilde-accent
            {0x29, 0x35 },
            //** ,< comma-less than
            {0x33, 0x36 },
            //** .> period-greater than
            {0x34, 0x37 },
            ///* /? slash-question mark
            {0x35, 0x38 },
            ///* Caps Lock
            {0x3A, 0x39 },
            ///* F1
            {0x3B, 0x3A },
            ///* F2
            {0x3C, 0x3B },
            ///* F3
            {0x3D, 0x3C },
            ///* F4
            {0x3E, 0x3D },
            ///* F5
            {0x3F, 0x3E },
            ///* F6
            {0x40, 0x3F },
            ///* F7
            {0x41, 0x40 },
            ///* F8
            {0x42, 0x41 },
            ///* F9
            {0x43, 0x42 },
            ///* F10
            {0x44, 0x43 },
            ///* F11
            {0x57, 0x44 },
            ///* F12
            {0x58, 0x45 },
            ///* Scroll Lock
            {0x46, 0x47 },
            ///* Pause
            {0x59, 0x48 },
            {0x45, 0x48 },
            ///* *
            {0x37, 0x55 },
            ///* -
            {0x4A, 0x56 },
            ///* +
            {0x4E, 0x57 },
            ///* 1 End
            {0x4F, 0x59 },
            ///* 2 Down Arrow
            {0x50, 0x5A },
            ///* 3 PageDown
            {0x51, 0x5B },
            ///* 4 Left Arrow
            {0x4B, 0x5C },
            ///* 5
            {0x4C, 0x5D },
            ///* 6 Right Arrow
            {0x4D, 0x5E },
            ///* 7 Home
            {0x47, 0x5F },
            ///* 8 Up Arrow
            {0x48, 0x60 },
            ///* 9 PageUp
            {0x49, 0x61 },
            ///* 0 Insert
            {0x52, 0x62 },
            ///* . Delete
            {0x53, 0x63 },
            ///* Non-US \ |
            {0x56, 0x64 },
            ///* Application
            {0x5E, 0x65 },
            //** Left Ctrl
            {0x1d, 0x70 },
            //** Left Shift
            {0x2a, 0x71 },
            //** Left Alt
            {0x38, 0x72 },
            //** Left GUI
            {0x5b, 0x73 },
            //** Right GUI
            {0x5c, 0x77 },
            //** Right Shift
            {0x36, 0x75 }
        };

        /// <summary>
        /// Holds codes too wide for a byte key, such as 0xe01d, apart from the byte-keyed table
        /// above.
        /// </summary>
        public static Dictionary<uint, byte> ScanCodeToVirtualKeyCode2 { get; } = new Dictionary<uint, byte>()
        {
            //* Right Ctrl
            {0xe01d, 0x74 },

            //* Right Alt
            {0xe038, 0x76 },
        };
    }
}
