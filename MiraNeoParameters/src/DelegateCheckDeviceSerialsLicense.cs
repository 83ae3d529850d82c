/*
 * Callback signature: a configuration type plus master and slave strings yield a bool.
 */
namespace MiraNeoParameters
{
    public delegate bool DelegateCheckDeviceSerialsLicense(ConfigurationTypeEnum configurationType, string master, string slave);
}
