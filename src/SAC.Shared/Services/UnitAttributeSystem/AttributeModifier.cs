using SAC.Shared.Enums;

namespace SAC.Shared.Services.UnitAttributeSystem
{
	public class AttributeModifier
	{
		public AttributeModifier(float value, AttributeModifierType modifierType)
		{
			Value = value;
			ModifierType = modifierType;
		}

		public float Value { get; set; }

		public AttributeModifierType ModifierType { get; set; }
	}
}
