/*
 * Scene-wide singleton that drives the in-game HUD: per-player stamina and point bars and button
 * sprites, looked up by player number. It also shows a between-rounds score screen and a final
 * winner screen. Opening either screen hides both players' bars, and closing it shows them again.
 * These show and hide steps address playerUIs by index 0 and 1, so the list needs at least two
 * entries.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public static UIManager Instance;

    [Serializable]
    public struct PlayerUI
    {
        public TouchDisplay touchDisplay;
        public ValueBar stamina;
        public ValueBar points;
        public GeneralManager.PlayerNumber playerNumber;
    }

    [Serializable]
    public struct ScoreScreenPage
    {
        public GameObject screen;
        public TextMeshProUGUI roundArea;
        public TextMeshProUGUI scoreArea;
    }

    [Serializable]
    public struct FinalScoreScreenPage
    {
        public GameObject screen;
        public TextMeshProUGUI PlayerName;
    }
    
    [SerializeField]
    private ScoreScreenPage scoreScreen;
    [SerializeField]
    private FinalScoreScreenPage finalScoreScreen;

    [SerializeField] private List<PlayerUI> playerUIs = new List<PlayerUI>();
    [SerializeField] private bool displayStamina = true;


    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            return;
        }
        else if(Instance != this)
        {
            // A second UIManager destroys its whole GameObject, not just this component.
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // Both players' bars start visible and both score screens start hidden, whatever state the
        // scene was saved in.
        playerUIs[0].stamina.gameObject.SetActive(true);
        playerUIs[0].points.gameObject.SetActive(true);
        playerUIs[1].stamina.gameObject.SetActive(true);
        playerUIs[1].points.gameObject.SetActive(true);
        scoreScreen.screen.SetActive(false);
        finalScoreScreen.screen.SetActive(false);

    }

    public void DefinePointBar(GeneralManager.PlayerNumber playerNumber, float value)
    {
        GetPlayer(playerNumber).points.DefineValue(value);
    }

    private PlayerUI GetPlayer(GeneralManager.PlayerNumber playerNumber)
    {
        // Find on a list of structs returns a default PlayerUI when no entry has that number. Its
        // ValueBar and TouchDisplay fields are then null, so every player number passed to the
        // Define methods must be present in the list.
        return playerUIs.Find(x => x.playerNumber == playerNumber);
    }
    
    public void DefineStaminaBar(GeneralManager.PlayerNumber playerNumber, float value)
    {
        GetPlayer(playerNumber).stamina.DefineValue(value);
    }
    public void DefineBlock(GeneralManager.PlayerNumber playerNumber, TouchDisplay.Touch touch, Sprite sprite)
    {
        GetPlayer(playerNumber).touchDisplay.DefineTouch(touch, sprite);
    }

    public void DisplayScorePage(int scorePlayerOne, int scorePlayerTwo, int roundNumber)
    {
        scoreScreen.screen.SetActive(true);
        // roundNumber is zero-based here, so 0 shows as "Round 1".
        scoreScreen.roundArea.text = $"Round {roundNumber+1}";
        // For scores 3 and 1 this shows "3 - 1".
        scoreScreen.scoreArea.text = scorePlayerOne.ToString() + " - "+ scorePlayerTwo.ToString();
        playerUIs[0].stamina.gameObject.SetActive(false);
        playerUIs[1].stamina.gameObject.SetActive(false);
        playerUIs[0].points.gameObject.SetActive(false);
        playerUIs[1].points.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the round score screen is closed here; the final screen has its own close method.
    /// </summary>
    public void CloseScorePage()
    {
        scoreScreen.screen.SetActive(false);
        playerUIs[0].stamina.gameObject.SetActive(true);
        playerUIs[1].stamina.gameObject.SetActive(true);
        playerUIs[0].points.gameObject.SetActive(true);
        playerUIs[1].points.gameObject.SetActive(true);
    }
    
    public void CloseFinalScorePage()
    {
        finalScoreScreen.screen.SetActive(false);
        playerUIs[0].stamina.gameObject.SetActive(true);
        playerUIs[1].stamina.gameObject.SetActive(true);
        playerUIs[0].points.gameObject.SetActive(true);
        playerUIs[1].points.gameObject.SetActive(true);
    }

    public void DisplayFinalScorePage(GeneralManager.PlayerNumber player)
    {
        finalScoreScreen.screen.SetActive(true);
        // Any value other than Player1 is shown as player two.
        finalScoreScreen.PlayerName.text = player == GeneralManager.PlayerNumber.Player1  ? "PLAYER ONE" : "PLAYER TWO";
        playerUIs[0].stamina.gameObject.SetActive(false);
        playerUIs[1].stamina.gameObject.SetActive(false);
        playerUIs[0].points.gameObject.SetActive(false);
        playerUIs[1].points.gameObject.SetActive(false);
    }

    public void DefineStaminaLimit(GeneralManager.PlayerNumber player, float value)
    {
        GetPlayer(player).stamina.DefineLimit(value);
    }
}
