/*
 * Parses monster spawn setups from text: line breaks are removed, entries are split on ';', and
 * each entry is read as comma-separated name, optional spawn type and optional spawn chance.
 * Entries that parse to null are dropped, so the list holds only accepted entries.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using SAC.Shared.BalancingData;

public class MonsterSetupDataHelperTest
{
    public static List<MonsterSetupData> DeserializeMonsterSetupDataFromString(string serialized)
    {
        List<MonsterSetupData> monsterSetupDatas = new List<MonsterSetupData>();
        // With line breaks stripped, only ';' separates entries, and one entry may span several
        // lines.
        serialized = serialized.Replace("\r", string.Empty).Replace("\n", string.Empty);
        string[] monsterSetupDataLines = serialized.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < monsterSetupDataLines.Length; i++)
        {
            if (string.IsNullOrEmpty(monsterSetupDataLines[i]))
                continue;

            MonsterSetupData monsterSetupData = DeserializeSingleMonsterSetupDataFromString(monsterSetupDataLines[i]);

            if (monsterSetupData != null)
                monsterSetupDatas.Add(monsterSetupData);
        }

        return monsterSetupDatas;
    }

    public static MonsterSetupData DeserializeSingleMonsterSetupDataFromString(string serialized)
    {
        MonsterSetupData monsterSetupData = new MonsterSetupData();
        string[] monsterSetupDataComponents = serialized.Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        // Empty parts are removed first, so positions shift: "Orc,,25" yields two parts and "25"
        // is read as the spawn type. Only one to three parts are accepted; four or more return
        // null.
        if (monsterSetupDataComponents.Length <= 0 || monsterSetupDataComponents.Length >= 4)
            return null;

        if (monsterSetupDataComponents.Length > 0)
            monsterSetupData.UnitName = monsterSetupDataComponents[0].Trim();
        else
            monsterSetupData.UnitName = string.Empty;

        // Parsing ignores case, but an unknown name throws, which stops the whole list parse.
        if (monsterSetupDataComponents.Length > 1)
            monsterSetupData.SpawnType = (SAC.Shared.Enums.SpawnType)System.Enum.Parse(typeof(SAC.Shared.Enums.SpawnType), monsterSetupDataComponents[1].Trim(), true);
        else
            monsterSetupData.SpawnType = SAC.Shared.Enums.SpawnType.Normal;

        if (monsterSetupDataComponents.Length > 2)
        {
            int spawnChance = 0;
            // A value that fails to parse leaves 0. Example: "Orc, normal, 25" gives name "Orc",
            // SpawnType Normal and SpawnChance 25.
            int.TryParse(monsterSetupDataComponents[2], out spawnChance);
            monsterSetupData.SpawnChance = spawnChance;
        }
        else
        {
            monsterSetupData.SpawnChance = 0;
        }

        return monsterSetupData;
    }

}
