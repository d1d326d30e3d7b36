/*
 * Drives the main menu from the first joystick. The vertical axis moves a highlight that wraps
 * around the options, button 0 fires the highlighted option's event, and button 1 leaves the
 * credits page. Each option maps through a serialized dictionary to a button animation and a
 * UnityEvent, and sounds play on hover, select and credits.
 */
using System;
using RotaryHeart.Lib.SerializableDictionary;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Countdown to the next axis read; it is reset to m_updateTime after each move, so holding the
    /// stick steps once per interval.
    /// </summary>
    private float m_currentUpdateTime;
    private float m_lastVerticalAxis;

    [SerializeField] private string gameScene = "";
    
    [SerializeField] private float m_updateTime = .3f;

    [SerializeField] private GameObject creditsPage;
    
    [SerializeField] private MainMenuDictionary m_mainMenuWindow = new MainMenuDictionary();
    
    public enum MainMenuOption
    {
        Play,
        Credits,
        Quit
    }

    [Serializable]
    public struct MenuOptionData
    {
        public AnimateButton animateButton;
        public UnityEvent asocciatedEvent;
    }

    [Serializable]
    public class MainMenuDictionary : SerializableDictionaryBase<MainMenuOption, MenuOptionData>
    {
    }


    private MainMenuOption m_currentMainMenuOption;

    public enum MenuWindow
    {
        MainMenu,
        CreditsPage
    }

    private MenuWindow m_currentWindow;

    // Start is called before the first frame update
    void Start()
    {
        creditsPage.SetActive(false);
        // m_currentMainMenuOption still holds its default, Play, so this switches the Play
        // animation off and then on again.
        HoverMainMenuOption(MainMenuOption.Play);
        
        
        //MUSIC
        SoundManager.Instance.Play(SoundManager.SoundName.MainMenu);
    }

    private void Update() {
        if (m_currentWindow == MenuWindow.MainMenu) {
            m_currentUpdateTime -= Time.deltaTime;
            //verticalAxis
            if (m_currentUpdateTime <= 0.0f) {
                // The 0.1 dead zone ignores small stick drift; while the stick stays centred the
                // timer is not reset, so the next push moves at once.
                float vertical = Input.GetAxis("Vertical");
                if (vertical > 0.1f) {
                    PreviousMainMenuOption(); //Su
                    m_currentUpdateTime = m_updateTime;
                } else if (vertical < -0.1f) {
                    NextMainMenuOption(); //giu
                    m_currentUpdateTime = m_updateTime;
                }
            }

            
            //input
            if (Input.GetKeyDown(KeyCode.Joystick1Button0)) {
                SelectMainMenuOption();
            }
        } else {
            
            //Se sei nell'altra finestra
            if (Input.GetKeyDown(KeyCode.Joystick1Button1)) {
                CloseCredits();
            }
        }
    }

    private void NextMainMenuOption() {
        int currentOption = (int) m_currentMainMenuOption;
        int totalLenght = Enum.GetNames(typeof(MainMenuOption)).Length;
        
        SoundManager.Instance.Play(SoundManager.SoundName.MenuHover);
        HoverMainMenuOption((MainMenuOption) (Module(currentOption + 1, totalLenght) ));
    }
    
    private void PreviousMainMenuOption() {
        int currentOption = (int) m_currentMainMenuOption;
        int totalLenght = Enum.GetNames(typeof(MainMenuOption)).Length;
        
        SoundManager.Instance.Play(SoundManager.SoundName.MenuHover);
        HoverMainMenuOption((MainMenuOption) (Module((currentOption - 1), totalLenght) ));
    }
    
    /// <summary>
    /// Stops the old highlight's animation before starting the new one; both options must be keys
    /// in m_mainMenuWindow.
    /// </summary>
    private void HoverMainMenuOption(MainMenuOption mainMenuOption) {
        m_mainMenuWindow[m_currentMainMenuOption].animateButton.Animate = false;
        m_mainMenuWindow[mainMenuOption].animateButton.Animate = true;
        
        m_currentMainMenuOption = mainMenuOption;
    }

    private void SelectMainMenuOption() {
        SoundManager.Instance.Play(SoundManager.SoundName.MenuSelect);
        // The null-conditional skips an option whose event was never assigned.
        m_mainMenuWindow[m_currentMainMenuOption].asocciatedEvent?.Invoke();
    }

    //bottone play
    public void Play() {
        SceneManager.LoadScene(gameScene);
    }

    //bottone Credits
    public void OpenCredits() {
        //attivare screen credits
        SoundManager.Instance.Play(SoundManager.SoundName.Credits);
        
        creditsPage.SetActive(true);
        m_currentWindow = MenuWindow.CreditsPage;
    }

    public void CloseCredits() {
        SoundManager.Instance.Stop(SoundManager.SoundName.Credits);
        
        creditsPage.SetActive(false);
        m_currentWindow = MenuWindow.MainMenu;
    }

    //Bottone Esci
    public void Quit() {
        Application.Quit();
    }

    /// <summary>
    /// Wraps into 0 to m-1 even for negative values: Module(-1, 3) is (-1 + 3) % 3 = 2, so moving
    /// up from Play reaches Quit.
    /// </summary>
    private int Module(int x, int m) {
        return (x%m + m)%m;
    }
}
