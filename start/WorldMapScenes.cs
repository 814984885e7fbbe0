// The start's world map, battle preparation and ally selection scenes: the chapter markers and stages placed on the map (from the chapter and stage data), the stage marker prefabs, the difficulty toggles, the ally slots and the preview and ally prefabs.
using System.Collections.Generic;
using Chimera.AssetManagement;
using FluffyUnderware.Curvy;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SceneData;

public static class WorldMapScenes
{
	private const int Difficulties = 3;
	private const int AllySlots = 2;
	private const float StageSpacing = 120f;

	public static void SetUp(GameObject sceneRoot)
	{
		switch (sceneRoot.name)
		{
			case "Menu_WorldMap":
				SetUpWorldMap(sceneRoot.GetComponent<WorldMapUIScene>());
				break;
			case "Menu_BattlePreparation":
				SetUpBattlePreparation(sceneRoot.GetComponent<BattlePreparationUIScene>());
				break;
			case "Popup_AllySelection":
				FriendlistBlind allyBlind = NewPrefab<FriendlistBlind>(sceneRoot.transform, "AllyBlind");
				SetField(sceneRoot.GetComponent<AllySelectionUIScene>(), "m_allyBlindPrefab", allyBlind.transform);
				GiveTextsOwnObjects(sceneRoot, true);
				break;
			case "Popup_StoryDialog":
				StoryDialogPopupUIScene story = sceneRoot.GetComponent<StoryDialogPopupUIScene>();
				foreach (string side in new[] { "m_LeftBtn", "m_RightBtn" })
				{
					((GameObject)GetField(story, side)).AddComponent<Button>().onClick.AddListener(story.TriggerNextDialogLine);
				}
				break;
		}
	}

	public static void RegisterMapTiles(GenericAssetProvider provider)
	{
		for (int tile = 1; tile <= 48; tile++)
		{
			string name = "WorldMap_Tile_" + tile.ToString("D2");
			Resources.Register(name, new Texture2D(1, 1) { name = name });
			provider.m_AssetInfos.Add(new EditorAssetInfo { NameId = name, AssetLoadingType = LoadingType.FromBundle, Path = name });
		}
	}

	private static void SetUpWorldMap(WorldMapUIScene map)
	{
		ChapterMapStagesGenerator generator = (ChapterMapStagesGenerator)GetField(map, "m_stagesGenerator");
		SetField(map, "m_mapAnimator", NewPart<Animator>(map.gameObject, "Map"));
		foreach (object fog in new[] { GetField(map, "m_fogOfWar"), GetField(generator, "m_fogOfWarController") })
		{
			SetField(fog, "m_fogMaterial", new Material((Shader)null));
			SetField(fog, "m_animationCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		}
		foreach (string clouds in new[] { "m_worldMapClouds", "m_chapterMapClouds" })
		{
			SetField(GetField(map, clouds), "m_fadeIn", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
			SetField(GetField(map, clouds), "m_fadeOut", AnimationCurve.EaseInOut(0f, 1f, 1f, 0f));
		}
		foreach (string field in new[] { "m_mainStagePrefab", "m_sideStagePrefab" })
		{
			SetUpStageMarker((GameObject)GetField(generator, field));
		}
		List<Chapter> chapters = (List<Chapter>)GetField(generator, "m_storyChapter");
		List<ChapterDifficultyIcon> markers = new List<ChapterDifficultyIcon>();
		GameObject pearls = new GameObject("ChapterPearls");
		pearls.SetActive(false);
		Component pearlsController = pearls.AddComponent(typeof(WorldMapUIScene).Assembly.GetType("StringOfPearlsController"));
		CurvyUISpline spline = (CurvyUISpline)GetField(pearlsController, "m_spline");
		pearls.transform.SetParent(map.transform, false);
		pearls.SetActive(true);
		CurvySplineSegment point = null;
		List<StageBalancingData> stages = DIContainer.BalancingProvider.GetBalancingDataProvider<StageBalancingData>().GetBalancingDataList();
		stages.Sort((left, right) => left.StageNumber.CompareTo(right.StageNumber));
		foreach (ChapterBalancingData chapterData in DIContainer.BalancingProvider.GetBalancingDataProvider<ChapterBalancingData>().GetBalancingDataList())
		{
			int chapterId = int.Parse(chapterData.NameId);
			Chapter chapter = new Chapter(chapterId);
			foreach (StageBalancingData stage in stages.FindAll(s => s.Chapter == chapterId && s.Difficulty == ChapterDifficulty.Normal))
			{
				string[] parts = stage.NameId.Split('_');
				chapter.addItemsToStageList(parts[1] + "_" + parts[2] + "_" + parts[3], new Vector2(StageSpacing * stage.StageNumber, StageSpacing * (stage.StageNumber % 2)), parts[3] == "s" ? Stage.StageType.Side : Stage.StageType.Main);
			}
			chapters.Add(chapter);
			AnimatedButton button = NewPart<AnimatedButton>(map.gameObject, "Chapter" + chapterId);
			button.transform.localPosition = new Vector3(StageSpacing * chapterId, 0f, 0f);
			button.onClick.AddListener(() => generator.ShowStageMarkerWithChapterId(chapterId));
			ChapterDifficultyIcon marker = button.gameObject.AddComponent<ChapterDifficultyIcon>();
			SetField(marker, "m_chapterId", chapterId);
			markers.Add(marker);
			point = spline.InsertAfter(point);
			point.localPosition = button.transform.localPosition;
			((List<int>)GetField(map, "m_chapterSplinePoints")).Add(markers.Count - 1);
		}
		spline.Refresh();
		SetField(map, "m_stringOfPearls", pearlsController);
		SetField(map, "m_chapterMarker", markers.ToArray());
		DifficultyToggles toggles = (DifficultyToggles)GetField(map, "m_difficultyToggles");
		Toggle[] difficulties = new Toggle[Difficulties];
		TextMeshProUGUI[] lockedTexts = new TextMeshProUGUI[Difficulties];
		ToggleGroup group = toggles.gameObject.AddComponent<ToggleGroup>();
		for (int i = 0; i < Difficulties; i++)
		{
			int difficulty = i;
			difficulties[i] = NewPart<Toggle>(toggles.gameObject, "Difficulty" + i);
			difficulties[i].group = group;
			difficulties[i].onValueChanged.AddListener(on => { if (on) map.UpdateDifficultyUi(difficulty); });
			lockedTexts[i] = difficulties[i].gameObject.AddComponent<TextMeshProUGUI>();
		}
		SetField(toggles, "m_difficultyToggles", difficulties);
		SetField(toggles, "m_lockedTexts", lockedTexts);
	}

	private static void SetUpStageMarker(GameObject prefab)
	{
		AddToPrefab<RectTransform>(prefab);
		AddToPrefab<ForceTouchButton>(prefab);
		AddToPrefab<StageDifficultyIcon>(prefab);
		StageDifficultyIcon icon = prefab.GetComponent<StageDifficultyIcon>();
		SetField(icon, "m_iconAnimator", NewPart<Animator>(prefab, "Icon"));
		SetField(icon, "m_markerRoot", NewChild(prefab, "MarkerRoot"));
		SetField(icon, "m_markerPoint", NewChild(prefab, "MarkerPoint"));
		AddToPrefab<InventoryBlind>(GetField(icon, "m_lootIconPrefab"));
		foreach (string side in new[] { "Left", "Right" })
		{
			GameObject parent = NewChild(prefab, "Loot" + side);
			parent.AddComponent<RectTransform>();
			AddEntry(icon, "m_lootPreviewContainers", "m_LootParent", parent, "m_LootPrefabContainer", NewChild(parent, "Loot"), "m_BorderPrefabContainer", NewChild(parent, "Borders"));
		}
	}

	private static void SetUpBattlePreparation(BattlePreparationUIScene preparation)
	{
		CharacterSelection selection = preparation.CharacterSelection;
		TextMeshProUGUI[] addAllyTexts = new TextMeshProUGUI[AllySlots];
		Text[] nameTexts = new Text[AllySlots];
		TextMeshProUGUI[] combatPowerTexts = new TextMeshProUGUI[AllySlots];
		GameObject[] arrows = new GameObject[AllySlots];
		Image[] circles = new Image[AllySlots];
		for (int i = 0; i < AllySlots; i++)
		{
			GameObject slot = NewChild(selection.gameObject, "AllySlot" + i);
			addAllyTexts[i] = NewPart<TextMeshProUGUI>(slot, "AddAlly");
			nameTexts[i] = NewPart<Text>(slot, "Name");
			combatPowerTexts[i] = NewPart<TextMeshProUGUI>(slot, "CombatPower");
			arrows[i] = NewChild(slot, "Arrow");
			circles[i] = NewPart<Image>(slot, "Circle");
		}
		SetField(selection, "m_addAllyText", addAllyTexts);
		SetField(selection, "m_allyNameText", nameTexts);
		SetField(selection, "m_allyCPText", combatPowerTexts);
		SetField(selection, "m_addAllyArrow", arrows);
		SetField(selection, "m_allyCircle", circles);
		AddToPrefab<InventoryBlind>(GetField(preparation, "m_lootIconPrefab"));
		((List<GameObject>)GetField(preparation, "m_lootIconPrefabs")).Add(NewPrefab<RectTransform>(preparation, "EmptyLootSlot").gameObject);
		List<GameObject> enemyIcons = (List<GameObject>)GetField(preparation, "m_enemyIconPrefabs");
		enemyIcons.Add(NewPrefab<RectTransform>(preparation, "EmptyEnemySlot").gameObject);
		enemyIcons.Add(NewPrefab<EnemyBlind>(preparation, "EnemyBlind").gameObject);
	}

	private static T NewPrefab<T>(Component scene, string name) where T : Component
	{
		Transform prefabs = scene.transform.Find("Prefabs");
		if (prefabs == null)
		{
			prefabs = NewChild(scene.gameObject, "Prefabs").transform;
			prefabs.gameObject.SetActive(false);
		}
		return NewPart<T>(prefabs.gameObject, name);
	}
}
