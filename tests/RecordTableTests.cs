/*
 * Each test writes a CSV as the records table for one record type into a fresh data folder, boots
 * the engine over it, lets the resource system load it for up to 30 frames, then builds the
 * records from it and runs a check. The table is dropped before and after each test so that every
 * test reads its own file. The checks cover expression and snippet cells that evaluate, and
 * malformed cells whose error names the record and the field.
 */
using System;
using System.IO;
using AssetBundles;
using BC;
using UnityEngine;
using Xunit;

// Record tables load as BattleChasersApplication loads them: RequestLoad, the resource system's frames, LoadFromData(All).
[Collection("engine")]
public class RecordTableTests
{
	static void LoadTable<T>(string csv, Action check) where T : BaseRecord<T>
	{
		string data = Directory.CreateTempSubdirectory("bc-data").FullName;
		Directory.CreateDirectory(Path.Combine(data, "AssetBundles", "records"));
		// The file name is the type name plus "s.csv", e.g. CombatBuffRecords.csv, matching the
		// resource key "records|CombatBuffRecords" that Unload uses.
		File.WriteAllText(Path.Combine(data, "AssetBundles", "records", typeof(T).Name + "s.csv"), csv);
		EngineLoop.Reset();
		AssetBundleManager.StandInReset();
		EngineLoop.Init(data);
		// Drops any copy of this table still held from an earlier test, so the load below reads
		// the new file.
		Unload<T>();
		try
		{
			BaseRecord<T>.RequestLoad();
			ResourceSystem.Instance.RequestLoads();
			// Stops as soon as nothing is loading, or after 30 frames at most.
			for (int frame = 0; frame < 30 && ResourceSystem.Instance.isLoading; frame++)
			{
				ResourceSystem.Instance.DoUpdate();
				EngineLoop.Frame();
			}
			BaseRecord<T>.LoadFromData(ELoadRecordFlag.All);
			check();
		}
		finally
		{
			Unload<T>();
		}
	}

	// drops the table (the game's unload of unwanted resources) so that the next load reads its own file
	static void Unload<T>() where T : BaseRecord<T>
	{
		ResourceRef<TextAsset> table = ResourceSystem.Instance.Load<TextAsset>("records|" + typeof(T).Name + "s");
		// Every counted reference is released so that UnloadUnwanted is free to drop the table.
		while (table.refCount > 0)
			table.Release();
		ResourceSystem.Instance.UnloadUnwanted();
		BaseRecord<T>.ClearCache();
	}

	[Fact]
	public void ExpressionAndSnippetCellsEvaluate() => LoadTable<CombatBuffRecord>(
		"id,tags,buffOrDebuff,attackPowerMod,hasteMod,trigger01\n" +
		"rage,offense,Buff,\"max(param1 * 2, AP / 10) + 1\",,\"applyBuff(buff=burn, target=AttachedPlusAllies, param1=AP * 1.5 + param2)\"\n" +
		"burn,fire,Debuff,,,\n", () =>
	{
		CombatBuffRecord rage = CombatBuffRecord.Find("rage");
		rage.attackPowerMod.variables["param1"] = 3;
		rage.attackPowerMod.variables["AP"] = 80;
		// max(3 * 2, 80 / 10) + 1 = max(6, 8) + 1 = 9.
		Assert.Equal(9f, rage.attackPowerMod.Evaluate(0f));
		Assert.True(rage.hasteMod.IsEmpty);

		CodeSnippet trigger = rage.trigger01;
		trigger.variables["AP"] = 40;
		trigger.variables["param2"] = 4;
		trigger.Evaluate();
		Assert.Equal("applyBuff", trigger.functionName);
		// AP * 1.5 + param2 = 40 * 1.5 + 4 = 64.
		Assert.Equal(64f, trigger.GetFloatArg("param1"));
		Assert.Equal(CombatBuffRecord.BuffTriggerTarget.AttachedPlusAllies, trigger.GetEnumArg("target", CombatBuffRecord.BuffTriggerTarget.Attached));
		Assert.Same(CombatBuffRecord.Find("burn"), trigger.GetRecordArg<CombatBuffRecord>("buff"));
	});

	[Theory]
	[InlineData("broken,\"AP * (2 +\",", "expression in field attackPowerMod")]
	[InlineData("broken,,\"applyBuff(buff=burn, param1=2\"", "script snippet in field trigger01")]
	public void MalformedCellNamesRecordAndField(string row, string field)
	{
		// Record.Exception gives null when nothing throws, so e?.Message is null then and the
		// Contains below fails.
		Exception e = Record.Exception(() => LoadTable<CombatBuffRecord>("id,attackPowerMod,trigger01\nburn,,\n" + row + "\n", () => { }));

		Assert.Contains("CombatBuffRecord with id 'broken': " + field, e?.Message);
	}
}
