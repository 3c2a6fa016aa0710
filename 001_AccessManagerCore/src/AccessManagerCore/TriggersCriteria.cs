/*
 * Carries an optional trigger ID filter that stays null until one is chosen.
 */
namespace AccessManagerCore
{
	public class TriggersCriteria
	{
		public int? triggerID;
		public TriggersCriteria()
		{
			triggerID = null;
		}
	}
}
