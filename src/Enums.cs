namespace ZalriLio.Licensing.Client
{
    internal enum LicenseMode
    {
        LOCAL_MACHINE = 0,
        REMOTE_MACHINE,
        REMOTE_INSTANCE
    }
    internal enum PersistStates
    {
        PersistAlways,
        PersistNever,
        PersistOnlyIfActivated
    }

    // The register root for all reg access in the activation code. 
    internal enum RegRoot
    {
        ZALRILIO_ROOT = 0,
        THINGUMMY_ROOT = 0x10,
        GUID_ROOT = 0x20
    }

    // An enumeration detailing the possibilities for the state of a trial product.
    internal enum TrialStatus
    {
        InTrial = 1,
        Expired,
        Tampered
    }

    internal enum ProcessorType
    {
        Unknown = 0,
        Intel386 = 386,
        Intel486 = 486,
        IntelPentium = 586,
        IntelIA64 = 2200,
        AMDX64 = 8664,
    };
}
