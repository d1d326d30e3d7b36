/*
 * Runs a two-player match of round-based play and is reached through the static Instance. Update
 * drives a small state machine: NotStarted starts a round; Playing refills stamina each frame
 * until a player's points reach the maximum; RoundFinished and GameFinished wait for a controller
 * button. Per-player points, stamina and rounds won live in m_playerData, which GameStart creates
 * or resets and every other method reads, so GameStart must run first. Round and game ends show
 * score pages and clear units and navmesh data, then block input briefly through LockInput so the
 * confirm button is not read at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

public class GeneralManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances destroy their own GameObject.
    /// </summary>
    public static GeneralManager Instance;

    [SerializeField]
    private float m_maxStamina = 100;
    [SerializeField]
    private float m_staminaPerSecond = 10;
    [SerializeField]
    private float m_statimaPerRepair = 50;
    [SerializeField]
    private float m_maxPoints = 50;
    [SerializeField]
    private int numberOfRounds = 5;

    private GameState m_gameState;

    private Dictionary<PlayerNumber, PlayerData> m_playerData = new Dictionary<PlayerNumber, PlayerData>();

    private int m_currentRound;

    public enum PlayerNumber
    {
        Player1,
        Player2
    };

    public enum GameState
    {
        /// <summary>
        /// The game has just been (re)started - the next update begins a new round.
        /// </summary>
        NotStarted,
        /// <summary>
        /// The game is happing.
        /// </summary>
        Playing,
        /// <summary>
        /// The game is done and the round is finished until the player says that they are ready to resume the game - after this the game state will be played again
        /// </summary>
        RoundFinished,
        /// <summary>
        /// The game is finished means one of the player won overall the game, the player will be asked to end thr game if wont be reload on the main menu, if not the game will restart by some second in NotStarted status
        /// </summary>
        GameFinished,
    }

    /// <summary>
    /// Per-player scores; ResetRoundData keeps RoundsWon so it can add up over a match, while
    /// ResetGameData clears it too.
    /// </summary>
    public class PlayerData
    {
        public float Points;
        public float Stamina;
        public int RoundsWon;

        public void ResetRoundData()
        {
            Points = 0;
            Stamina = 0;
        }

        public void ResetGameData()
        {
            Points = 0;
            Stamina = 0;
            RoundsWon = 0;
        }
    }

    private delegate void RoundVictoryDelegate(PlayerData winnerData, PlayerData loserData);
    private delegate void RoundDrawDelegate(PlayerData playerData1, PlayerData playerData2);
    private delegate void GameVictoryDelegate(PlayerData winnerData, PlayerData loserData);

    /// <summary>
    /// Raised with null-conditional calls, so nothing happens when no handler is attached.
    /// </summary>
    private GameVictoryDelegate OnGameVictory;
    private RoundDrawDelegate OnRoundDraw;
    private RoundVictoryDelegate OnRoundVictory;
    private UnitSpawnManager unitSpawnManager;
    public NavMeshRuntimeBuilder navMeshBuilder;
    
    void Awake()
    {
        // singleton
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Read from this same GameObject; RoundEnds and GameEnd call into it.
        unitSpawnManager = GetComponent<UnitSpawnManager>();
        GameStart();
    }

    // Update is called once per frame
    void Update()
    {
        // GameStart leaves the state at NotStarted, so the first frame after it begins a round.
        if (m_gameState == GameState.NotStarted)
        {
            RoundStart();
        }
        else if (m_gameState == GameState.Playing)
        {
            // check if round end
            if (CheckRoundEndConditions())
            {
                // Placeholder value only; it is read only when CheckGameEndConditions returns true
                // and has set it.
                PlayerNumber winner = PlayerNumber.Player1;
                if (CheckGameEndConditions(ref winner))
                {
                    GameEnd(winner);
                }
                else
                {
                    RoundEnds();
                }
            }
            else
            {
                UpdatePlayersStamina();
            }
        }
        else if (m_gameState == GameState.RoundFinished && !lockInput)
        {
            // Button 0 on either joystick confirms.
            if (Input.GetKeyDown(KeyCode.Joystick1Button0) || Input.GetKeyDown(KeyCode.Joystick2Button0))
            {
                UIManager.Instance.CloseScorePage();
                RoundStart();
            }
        }
        else if (m_gameState == GameState.GameFinished && !lockInput)
        {
            if (Input.GetKeyDown(KeyCode.Joystick1Button0) || Input.GetKeyDown(KeyCode.Joystick2Button0))
            {
                UIManager.Instance.CloseFinalScorePage();
                GameStart();
            }
            else if (Input.GetKeyDown(KeyCode.Joystick1Button1) || Input.GetKeyDown(KeyCode.Joystick2Button1))
            {
                // Returns to the scene at build index 0.
                SceneManager.LoadScene(0);
            }
        }
    }

    void GainStamina(PlayerNumber playerNumber, float staminaGain)
    {
        // Clamped to the range 0 to m_maxStamina, so gains above the cap are discarded.
        m_playerData[playerNumber].Stamina = Mathf.Clamp(m_playerData[playerNumber].Stamina + staminaGain, 0, m_maxStamina);
        UpdateStaminaUI(playerNumber);
    }

    bool LoseStamina(PlayerNumber playerNumber, float staminaLose)
    {
        // Stamina is spent only when the whole cost is available; otherwise it is left untouched
        // and the call returns false.
        if (m_playerData[playerNumber].Stamina >= staminaLose)
        {
            m_playerData[playerNumber].Stamina = Mathf.Clamp(m_playerData[playerNumber].Stamina - staminaLose, 0, m_maxStamina);
            UpdateStaminaUI(playerNumber);
            SoundManager.Instance.Play(SoundManager.SoundName.StaminaUsed);
            return true;
        }

        // The bar is refreshed on both outcomes.
        UpdateStaminaUI(playerNumber);
        return false;
    }

    void UpdatePlayersStamina()
    {
        // Frame-rate independent: at 60 fps with 10 per second each player gains about 0.167 per
        // frame.
        float staminaGain = m_staminaPerSecond * Time.deltaTime;
        GainStamina(PlayerNumber.Player1, staminaGain);
        GainStamina(PlayerNumber.Player2, staminaGain);
    }

    public void GainPoints(PlayerNumber playerNumber, float pointsGain)
    {
        // Clamped to 0 through m_maxPoints, so reaching exactly the maximum is enough for
        // CheckPlayerWin, and a negative gain cannot go below zero.
        m_playerData[playerNumber].Points = Mathf.Clamp(m_playerData[playerNumber].Points + pointsGain, 0, m_maxPoints);
        UpdatePointBarUI(playerNumber);
    }

    void UpdateStaminaUI(PlayerNumber player)
    {
        // The UI receives a fraction from 0 to 1.
        UIManager.Instance.DefineStaminaBar(player, m_playerData[player].Stamina / m_maxStamina);
    }

    void UpdatePointBarUI(PlayerNumber player)
    {
        UIManager.Instance.DefinePointBar(player, m_playerData[player].Points / m_maxPoints);
    }

    public void GameStart()
    {
        SoundManager.Instance.Stop(SoundManager.SoundName.GameEnd);
        // reset score if first start
        if (m_playerData.Count == 0)
        {
            m_playerData.Add(PlayerNumber.Player1, new PlayerData());
            m_playerData.Add(PlayerNumber.Player2, new PlayerData());
        }
        else
        {
            m_playerData[PlayerNumber.Player1].ResetGameData();
            m_playerData[PlayerNumber.Player2].ResetGameData();
        }

        m_gameState = GameState.NotStarted;
    }

    public void RoundStart()
    {
        SoundManager.Instance.Stop(SoundManager.SoundName.RoundEnd);
        SoundManager.Instance.Play(SoundManager.SoundName.Game);
        // Clears points and stamina but keeps rounds won.
        m_playerData[PlayerNumber.Player1].ResetRoundData();
        m_playerData[PlayerNumber.Player2].ResetRoundData();

        UpdateStaminaUI(PlayerNumber.Player1);
        UpdateStaminaUI(PlayerNumber.Player2);

        UpdateStaminaLimiteUI(PlayerNumber.Player1);
        UpdateStaminaLimiteUI(PlayerNumber.Player2);

        UpdatePointBarUI(PlayerNumber.Player1);
        UpdatePointBarUI(PlayerNumber.Player2);

        // The boards are prepared before the state switches to Playing, so the first Playing frame
        // sees them.
        GridSystemManager.Instance.PrepareBoards();

        m_gameState = GameState.Playing;

        // Each player starts a round with 50 stamina; with the default 100 cap and 50 repair cost,
        // one repair is affordable at once.
        GainStamina(PlayerNumber.Player1, 50);
        GainStamina(PlayerNumber.Player2, 50);
    }

    void UpdateStaminaLimiteUI(PlayerNumber player)
    {
        // With the defaults, 50 / 100 puts the marker at the middle of the bar.
        UIManager.Instance.DefineStaminaLimit(player, m_statimaPerRepair / m_maxStamina);
    }

    bool CheckGameEndConditions(ref PlayerNumber winner)
    {
        // A strict majority of rounds: 5 gives 5 / 2 + 1 = 3, and 4 also gives 3 because of
        // integer division.
        int winCondition = (numberOfRounds / 2) + 1;
        // Player1 is checked first, but only one player's count changes per round, so both cannot
        // reach the threshold on the same frame.
        if (m_playerData[PlayerNumber.Player1].RoundsWon >= winCondition)
        {
            winner = PlayerNumber.Player1;
            m_gameState = GameState.GameFinished;
            OnGameVictory?.Invoke(m_playerData[PlayerNumber.Player1], m_playerData[PlayerNumber.Player2]);
            return true;
        }

        if (m_playerData[PlayerNumber.Player2].RoundsWon >= winCondition)
        {
            winner = PlayerNumber.Player2;
            m_gameState = GameState.GameFinished;
            OnGameVictory?.Invoke(m_playerData[PlayerNumber.Player2], m_playerData[PlayerNumber.Player1]);
            return true;
        }

        return false;

    }

    bool CheckRoundEndConditions()
    {
        bool p1Win = CheckPlayerWin(PlayerNumber.Player1);
        bool p2Win = CheckPlayerWin(PlayerNumber.Player2);

        // A draw, where both reach the maximum on the same frame, ends the round without adding a
        // win for either player.
        if (p1Win && p2Win)
        {
            OnRoundDraw?.Invoke(m_playerData[PlayerNumber.Player1], m_playerData[PlayerNumber.Player2]);
            m_gameState = GameState.RoundFinished;
            return true;
        }
        else if (p1Win)
        {
            m_playerData[PlayerNumber.Player1].RoundsWon++;
            m_gameState = GameState.RoundFinished;
            OnRoundVictory?.Invoke(m_playerData[PlayerNumber.Player1], m_playerData[PlayerNumber.Player2]);
            return true;
        }
        else if (p2Win)
        {
            m_playerData[PlayerNumber.Player2].RoundsWon++;
            m_gameState = GameState.RoundFinished;
            OnRoundVictory?.Invoke(m_playerData[PlayerNumber.Player2], m_playerData[PlayerNumber.Player1]);
            return true;
        }
        return false;
    }

    bool CheckPlayerWin(PlayerNumber playerNumber)
    {
        return m_playerData[playerNumber].Points >= m_maxPoints;
    }

    void RoundEnds()
    {
        SoundManager.Instance.Stop(SoundManager.SoundName.Game);
        SoundManager.Instance.Play(SoundManager.SoundName.RoundEnd);
        // m_currentRound is passed before it is incremented, so the first round's page receives 0.
        UIManager.Instance.DisplayScorePage(m_playerData[PlayerNumber.Player1].RoundsWon, m_playerData[PlayerNumber.Player2].RoundsWon, m_currentRound);
        m_currentRound++;

        m_gameState = GameState.RoundFinished;

        // Only one lock coroutine runs at a time; LockInput clears the handle when it finishes.
        if (lockCoroutine == null)
        {
            lockCoroutine = StartCoroutine(LockInput());
        }

        unitSpawnManager.ResetUnit();
        // The navmesh builder is optional; without it only units are reset.
        if (navMeshBuilder != null)
        {
            navMeshBuilder.RemoveCurrentNavMeshData();
        }
    }

    /// <summary>
    /// Seconds during which end-of-round and end-of-game input is ignored.
    /// </summary>
    public float lockDelay = 0.5f;

    bool lockInput = false;
    Coroutine lockCoroutine;

    IEnumerator LockInput()
    {
        lockInput = true;
        yield return new WaitForSeconds(lockDelay);
        lockInput = false;
        lockCoroutine = null;
        yield return null;
    }

    public void GameEnd(PlayerNumber winner)
    {
        SoundManager.Instance.Stop(SoundManager.SoundName.Game);
        SoundManager.Instance.Play(SoundManager.SoundName.GameEnd);
        UIManager.Instance.DisplayFinalScorePage(winner);
        // Round numbering restarts for the next match.
        m_currentRound = 0;

        m_gameState = GameState.GameFinished;
        unitSpawnManager.ResetUnit();
        if (navMeshBuilder != null)
        {
            navMeshBuilder.RemoveCurrentNavMeshData();
        }

        if (lockCoroutine == null)
        {
            lockCoroutine = StartCoroutine(LockInput());
        }
    }

    /// <summary>
    /// Stamina is checked here before the grid is asked to repair, and it is spent only if that
    /// repair succeeds, so a refused repair costs nothing.
    /// </summary>
    public void RepairCell(PlayerNumber player, TouchDisplay.Touch itemKey)
    {
        if (m_playerData[player].Stamina >= m_statimaPerRepair)
        {
            // test if cell can be repaired
            if (GridSystemManager.Instance.TryToRepairTheCell(player, itemKey))
            {
                // lose stamina
                LoseStamina(player, m_statimaPerRepair);
            }
        }
        else
        {
            // Played only when the player cannot afford a repair, not when the grid refuses one.
            SoundManager.Instance.Play(SoundManager.SoundName.NotEnoughStamina);
        }
    }
}
