/*
 * Declares a Prism pub-sub event whose payload pairs a hardware identifier string with a one-byte
 * profile index for subscribers.
 */
using Prism.Events;

namespace X570Lib.Events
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
    public class ProfileIndexChanged : PubSubEvent<ProfileIndexChangedArgs>
    {

    }
}
