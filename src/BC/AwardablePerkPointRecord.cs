/*
 * Holds perk points awarded per hero and reads them by reflection: id "gully" returns gullyPoints,
 * and an id without a matching public field returns 0.
 */
namespace BC
{	
	using System.Reflection;

	public class AwardablePerkPointRecord : BaseRecord<AwardablePerkPointRecord>
	{
		public int garrisonPoints;
		public int gullyPoints;
		public int calibrettoPoints;
		public int knolanPoints;
		public int redMonikaPoints;
		public int alumonPoints;

		public int GetRewardPointsFor(string id)
		{
			FieldInfo field = typeof(AwardablePerkPointRecord).GetField(id + "Points");
			if (field != null)
			{
				return (int)field.GetValue(this);
			}
			return 0;
		}
	}
}
