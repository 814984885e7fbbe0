/*
 * Serializable world-map data: a chapter has an ID and an ordered list of stages, and each stage
 * has an ID, a map position and a main or side type. The stage generator walks these lists in
 * order to place and link stage markers.
 */
using System;
using System.Collections.Generic;
using SAC.Shared;
using Assets;
using SAC.Shared.Enums;
using UnityEngine;
using FluffyUnderware.Curvy;
using SAC.Shared.Models;

[Serializable]
public class Chapter
{
    [SerializeField]
    private int m_chapterID;
    [SerializeField]
    private List<Stage> m_stagesPerLevel = new List<Stage>();

    public Chapter(int chapterID)
    {
        m_chapterID = chapterID;
    }

    public int ChapterID
    {
        get { return m_chapterID; }
    }

    public List<Stage> StagesPerLevel
    {
        get { return m_stagesPerLevel; }
    }

    /// <summary>
    /// Appends to the end, so the call order sets the stage order; duplicate IDs are not checked.
    /// </summary>
    public void addItemsToStageList(string stageID, Vector2 positionOnMap, Stage.StageType stageType)
    {
        m_stagesPerLevel.Add(new Stage(stageID, positionOnMap, stageType));
    }
}

[Serializable]
public class Stage
{
    [SerializeField]
    private string m_stageID;
    [SerializeField]
    private Vector2 m_positionOnMap;
    [SerializeField]
    private StageType m_stageType;

    /// <summary>
    /// The type picks the marker prefab and affects whether a marker is clickable and ends
    /// generation.
    /// </summary>
    public enum StageType
    {
        Main,
        Side,
    }

    public Stage(string stageID, Vector2 stageUIPosition, StageType stageType)
    {
        m_stageID = stageID;
        m_positionOnMap = stageUIPosition;
        m_stageType = stageType;
    }

    public string StageID
    {
        get { return m_stageID; }
        set { m_stageID = value; }
    }

    public Vector2 PositionOnMap
    {
        get { return m_positionOnMap; }
        set { m_positionOnMap = value; }
    }

    public StageType CurrentStageType
    {
        get { return m_stageType; }
    }
}
