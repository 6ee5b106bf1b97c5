// Stand-in for NServiceBus 5.x (NServiceBus.Config.KeyFormat): the format of a Rijndael key setting.
namespace NServiceBus.Config
{
    public enum KeyFormat
    {
        Ascii = 0,
        ASCII = Ascii,
        Base64 = 1
    }
}
