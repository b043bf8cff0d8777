/*
 * Byte event codes that tag request, response, result and ready messages sent through Photon.
 */
namespace Nest.Photon
{
    public static class CustomEventCode
    {
        public const byte Request = 50;
        public const byte Response = 51;
        public const byte Result = 52;
        public const byte ReadySignal = 53;
    }
}
