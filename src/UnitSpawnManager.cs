using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends a wave of one unit per player every m_waveDelay seconds while the NavMesh is ready, and
/// removes the units at the end of a round or match.
/// </summary>
public class UnitSpawnManager : MonoBehaviour
{
    [SerializeField]
    private GameObject m_unitPrefab;
    [SerializeField]
    private float m_waveDelay = 2f;

    private float m_waveTimer;
    private List<UnitMovement> m_units = new List<UnitMovement>();

    void Update()
    {
        if (!GridSystemManager.Instance.IsNavMeshReady)
        {
            return;
        }

        m_waveTimer += Time.deltaTime;
        if (m_waveTimer >= m_waveDelay)
        {
            m_waveTimer -= m_waveDelay;
            SoundManager.Instance.Play(SoundManager.SoundName.SpawnWave);
            SpawnUnit(GeneralManager.PlayerNumber.Player1);
            SpawnUnit(GeneralManager.PlayerNumber.Player2);
        }
    }

    void SpawnUnit(GeneralManager.PlayerNumber owner)
    {
        UnitMovement unit = Instantiate(m_unitPrefab).GetComponent<UnitMovement>();
        unit.unitOwner = owner;
        // The board is already ready, so the unit would miss OnBoardReady: its spawn starts here.
        unit.StartSpawnAndPathfindingCoroutine();
        m_units.Add(unit);
    }

    /// <summary>
    /// Destroys every unit still alive and restarts the wave timer.
    /// </summary>
    public void ResetUnit()
    {
        foreach (UnitMovement unit in m_units)
        {
            if (unit != null)
            {
                Destroy(unit.gameObject);
            }
        }

        m_units.Clear();
        m_waveTimer = 0;
    }
}
