namespace MiraNeoDiagnostics.Basic
{
    /// <summary>
    /// Product identity of the instrument, as the licensing engine compares it with the product
    /// the licence server names for a key.
    /// </summary>
    public static class A1040UIIdentification
    {
        public const string HW_PUBLIC_NAME = "Ultrasonic array instrument";

        public const string HW_ALIAS_NAME = "ultrasonic-array";

        public const int HW_ID = 1;
    }
}
