/*
 * Enumerates the template names a caller can choose; each member is only a name and carries no
 * styling data of its own.
 */
namespace KellermanSoftware.HTMLReports
{
	public enum TemplateName
	{
			BlackAndBlue,
			BlackAndWhite,
			BlackAndWhiteCompact,
			BlueSteel,
			Dark,
			Dazzler,
			Forrest,
			GoldAndBrown,
			GreenMachine,
			GreyCouncil,
			InTheNavy,
			ItCameFromTheDesert,
			LemonLimeSoda,
			MaterialGirl,
			Ocean,
			Orangesicle,
			OrangeSoda,
			Plum,
			RealTeal,
			RedAlert,
			YellowAndBlackAttack
	}
}
