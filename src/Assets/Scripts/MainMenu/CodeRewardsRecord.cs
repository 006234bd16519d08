using System.Collections.Generic;
using System.Text;
using BC;

/// <summary>
/// A code the player can type in the main menu's Extras to claim rewards (promo / backer / deluxe edition codes).
/// The table keeps only the code's checksum (GetChecksum of the code), not the code itself.
/// A claimed code is a GameState flag "CodeRewardsRecord:&lt;id&gt;", so it is saved with the game, survives New Game+
/// (where the rewards are given again) and can unlock things by itself ("backerPortraits", "deluxeManual").
/// Loaded from records|CodeRewardsRecords.
/// </summary>
public class CodeRewardsRecord : BaseRecord<CodeRewardsRecord>
{
	public int checksum;			///< GetChecksum of the code that claims this record
	public LocString title;			///< Title of the pop-up shown once claimed
	public LocString popUpBody;		///< Body of the pop-up shown once claimed
	public int goldReward;
	public List<ItemRecord> itemRewards = new List<ItemRecord>();

	private const string CLAIMED_FLAG_PREFIX = "CodeRewardsRecord:";

	public CodeRewardsRecord()
	{}

	private string claimedFlag
	{
		get { return CLAIMED_FLAG_PREFIX + id; }
	}

	public override void OnCreationComplete()
	{
		title = CreateLocString("title");
		popUpBody = CreateLocString("popUpBody");
	}

	public override IEnumerable<BaseRecordType> GetReferencedRecords()
	{
		foreach (ItemRecord itemRecord in itemRewards)
		{
			yield return itemRecord;
		}
	}

	/// <summary>
	/// The checksum of a typed code: case, spaces and dashes don't count ("abcd-1234" = "ABCD1234").
	/// The same on every machine (not string.GetHashCode), so it can be kept in the record table.
	/// </summary>
	public static int GetChecksum(string code)
	{
		StringBuilder normalized = new StringBuilder();
		foreach (char c in code)
		{
			if (c == '-' || char.IsWhiteSpace(c))
			{
				continue;
			}
			normalized.Append(char.ToUpperInvariant(c));
		}

		// 32-bit FNV-1a over the normalized characters
		unchecked
		{
			uint hash = 2166136261;
			for (int i = 0; i < normalized.Length; i++)
			{
				hash ^= normalized[i];
				hash *= 16777619;
			}
			return (int)hash;
		}
	}

	/// <summary>
	/// Whether the code was claimed in the current game.
	/// </summary>
	public bool IsClaimed()
	{
		return Singleton<GameState>.Instance.GetFlag(claimedFlag) != 0;
	}

	/// <summary>
	/// Claims the code: marks it claimed and gives its gold and items to the party's inventory.
	/// A code already claimed gives nothing and returns false, unless reclaim is set (New Game+ gives the
	/// rewards of the claimed codes again).
	/// </summary>
	public bool TryClaimRewards(bool reclaim = false)
	{
		if (IsClaimed() && !reclaim)
		{
			return false;
		}

		GameState gameState = Singleton<GameState>.Instance;
		gameState.SetFlag(claimedFlag, 1);

		foreach (ItemRecord itemRecord in itemRewards)
		{
			gameState.inventory.AddItem(new ItemInstance(itemRecord, 1, -1), false, true);
		}

		if (goldReward > 0)
		{
			gameState.inventory.AddGold(goldReward, false);
		}

		return true;
	}
}
