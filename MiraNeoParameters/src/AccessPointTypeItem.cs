/*
 * Chooses the access point type, device or Wi-Fi, starting at device; its name and labels are
 * fixed English text rather than translated resources.
 */
namespace MiraNeoParameters
{
    public class AccessPointTypeItem : EnumStringParameterItem<AccessPointTypeEnum>
    {
        protected override AccessPointTypeEnum VALUE_DEFAULT { get { return AccessPointTypeEnum.DEVICE; } }

        public AccessPointTypeEnum APType { get { return _value; } }

        public override string Name { get { return "Access point"; } }

        public override string ToString() { return ToString(_value); }

        public override string ToString(AccessPointTypeEnum v)
        {
            switch (v)
            {
                case AccessPointTypeEnum.DEVICE: return "Device";
                case AccessPointTypeEnum.WIFI: return "Wi-Fi";
                // Any other enum value gets an empty label.
                default: return "";
            }
        }
    }
}
