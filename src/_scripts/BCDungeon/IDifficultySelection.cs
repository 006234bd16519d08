namespace BCDungeon
{
	/*
	 * Implemented by a component on a DifficultySelector option: when the selector picks the
	 * option for the current dungeon star level it calls Select on it.
	 * */
	public interface IDifficultySelection
	{
		void Select(bool manuallySpawned);
	}
}
