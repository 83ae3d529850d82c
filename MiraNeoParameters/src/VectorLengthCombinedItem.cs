/*
 * Wraps one IVectorLengthItem and presents it as a string-valued parameter with the localized
 * depth label and GuiResource.m unit. The constructor chooses VectorLengthEBoostingItem or
 * VectorLengthGenericItem once from its flag and forwards that item's change event. Every value
 * operation and the ADC frequency properties delegate to the wrapped item.
 */
using System;


using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class VectorLengthCombinedItem : ParameterItem
    {
		protected bool IsEBoosting;

		/// <summary>
		/// Only the instance created in the constructor is subscribed to the change event; an item
		/// assigned later through the protected setter does not forward its changes here.
		/// </summary>
		public IVectorLengthItem VectorLengthItem { get; protected set;}

        public VectorLengthCombinedItem(bool bEBoosing)
			: base()
        {
			IsEBoosting = bEBoosing;
			if (bEBoosing)
				VectorLengthItem = new VectorLengthEBoostingItem ();
			else
				VectorLengthItem = new VectorLengthGenericItem ();
			VectorLengthItem.ParameterChangedEvent += OnParameterChanged;
        }

        public override string Name
        {
            get
            {
                return GuiResource.Depth;
            }
        }
        public override string Unit
        {
            get
            {
                return GuiResource.m;
            }
        }
        public override bool IsStringRepresentation
        {
            get
            {
                return true;
            }
        }
        public override bool IsImageRepresentation
        {
            get
            {
                return false;
            }
        }

        public override string ToString()
        {
			return VectorLengthItem.ToString ();
        }

        public override void TryToDecrement()
        {
			VectorLengthItem.TryToDecrement ();
        }

        public override void TryToIncrement()
        {
			VectorLengthItem.TryToIncrement ();
        }

        public override void TryToSetNewValue(string strValue)
        {
            // Method intentionally left empty.
        }

        public override void SetDefaultValue()
        {
            VectorLengthItem.SetDefaultValue ();
        }

		public void SetNewValue(int newValue)
		{
			VectorLengthItem.SetNewValue (newValue);
		}

		/// <summary>
		/// These read through to the wrapped item on each access; nothing is cached here.
		/// </summary>
		public int VectorLength { get { return VectorLengthItem.VectorLength;}}
		public int ADCFrequency_Hz_Default { get{return VectorLengthItem.ADCFrequency_Hz_Default;} }
		public int ADCFrequency_Hz              { get{ return VectorLengthItem.ADCFrequency_Hz;} }
		public string ADCFrequency_MHz_str      { get{ return VectorLengthItem.ADCFrequency_MHz_str;} }
    }
}
