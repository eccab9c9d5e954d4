/*
 * Hands out chunk scene names in sequence and tracks where the next chunk goes. Tutorial and begin
 * names come from their arrays by advancing indices. Random chunks come from an order array
 * installed by SetSceneOrder (InitRandomScene can build one), combined with the current
 * difficulty. After the order runs out, the destination name is returned once. LevelDesign chunks
 * report themselves as current root on Awake, and MoveLevelPosition shifts the root position and
 * every live chunk together.
 */
using UnityEngine;

/// <summary>
/// The race track: which chunk scene comes next (tutorial, begin, then the shared random order at the current difficulty,
/// then the destination), where it is placed, and the track length.
/// </summary>
public class LevelManager : UnitySingleton<LevelManager>
{
    public const float LevelLength = 46f;

    public bool TestScene;
    public string TestSceneName = string.Empty;
    public int TestBackground = 1;
    public string[] BeginScenes = { "Difficulty_Starting_01" };
    public string[] TutorialScenes = { "Guide01", "Guide02" };
    public int RandomSceneCount = 10;
    public int ScenesPerDifficulty = 5;
    public int MaxDifficulty = 3;

    private Vector3 m_levelRootPos;
    private GameObject m_currentLevelRoot;
    private GameObject m_previousLevelRoot;
    private string m_currentLevelName = string.Empty;
    private int[] m_sceneOrder = new int[0];
    private int m_sceneIndex;
    private int m_beginIndex;
    private int m_tutorialIndex;
    private int m_difficulty = 1;

    public Vector3 LevelRootPos { get { return m_levelRootPos; } }

    public GameObject CurrentLevelRoot
    {
        get
        {
            // The new LevelDesign's Awake calls SetCurrentLevelRoot, which fills
            // m_currentLevelRoot before the return reads it.
            if (m_currentLevelRoot == null)
                new GameObject("LevelRoot").AddComponent<LevelDesign>();
            return m_currentLevelRoot;
        }
    }

    public float CurrentLevelLength
    {
        // One begin scene, ten random scenes and one destination give (1 + 10 + 1) * 46 = 552.
        get { return (BeginScenes.Length + m_sceneOrder.Length + 1) * LevelLength; }
    }

    public bool BeginSceneDone { get { return m_beginIndex >= BeginScenes.Length; } }

    public bool TutorialSceneDone { get { return m_tutorialIndex >= TutorialScenes.Length; } }

    public void SetLevelRootPos(Vector3 pos)
    {
        m_levelRootPos = pos;
    }

    public void SetCurrentLevelRoot(GameObject root)
    {
        m_currentLevelRoot = root;
        // A null root resets the random and tutorial progress, but not the begin index or the
        // scene order.
        if (root == null)
        {
            m_previousLevelRoot = null;
            m_sceneIndex = 0;
            m_tutorialIndex = 0;
            m_difficulty = 1;
        }
    }

    public void SetPreviousLevelRoot(GameObject root)
    {
        m_previousLevelRoot = root;
    }

    public void SetCurrentLevelName(string name)
    {
        m_currentLevelName = name;
    }

    public void MoveLevelPosition(Vector3 offset)
    {
        m_levelRootPos += offset;
        foreach (LevelDesign d in LevelDesign.All)
        {
            if (d)
                d.transform.position += offset;
        }
    }

    public int[] InitRandomScene()
    {
        int[] order = new int[RandomSceneCount];
        for (int i = 0; i < order.Length; i++)
        {
            // The integer Random.Range excludes its maximum, so values run from 1 to
            // ScenesPerDifficulty.
            order[i] = Random.Range(1, ScenesPerDifficulty + 1);
        }
        return order;
    }

    public void SetSceneOrder(int[] order)
    {
        m_sceneOrder = order ?? new int[0];
        m_sceneIndex = 0;
        m_difficulty = 1;
    }

    public void ResetBeginScene()
    {
        m_beginIndex = 0;
    }

    public string NextBeginScene()
    {
        return BeginScenes[m_beginIndex++];
    }

    public string NextTutorialScene()
    {
        return TutorialScenes[m_tutorialIndex++];
    }

    public void SetLevelDifficulty(int difficulty)
    {
        m_difficulty = Mathf.Clamp(difficulty, 1, MaxDifficulty);
    }

    public string GetRandomSceneNameOfDifficulty()
    {
        if (m_sceneIndex < m_sceneOrder.Length)
        {
            // Difficulty 2 with order value 3 gives "Difficulty_2_03".
            return string.Format("Difficulty_{0}_{1:00}", m_difficulty, m_sceneOrder[m_sceneIndex++]);
        }
        // The increment happens even on a miss, so the destination is returned exactly once; later
        // calls return an empty string.
        if (m_sceneIndex++ == m_sceneOrder.Length)
        {
            return UnitySingleton<GameManager>.Instance.EndLevelName;
        }
        return string.Empty;
    }
}
