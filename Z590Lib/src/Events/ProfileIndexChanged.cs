/*
 * Defines a Prism pub-sub event whose payload carries a hardware identifier and a byte profile
 * index, both settable after construction.
 */
using Prism.Events;

namespace Z590Lib.Events
{
    public class ProfileIndexChangedArgs
    {
        public string HardwareId { get; set; }
        public byte ProfileIndex { get; set; }

        public ProfileIndexChangedArgs(string hardwareId, byte profileIndex)
        {
            HardwareId = hardwareId;
            ProfileIndex = profileIndex;
        }
    }

    public class ProfileIndexChanged : PubSubEvent<ProfileIndexChangedArgs> { }  
}
