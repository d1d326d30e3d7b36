/*
 * Gives each of two players a controller whose four joystick buttons map to touch values, and
 * polls both controllers every frame. A button press asks GeneralManager.Instance to repair with
 * that player and touch.
 */
using UnityEngine;
using System.Collections.Generic;
using static UnityEngine.KeyCode;

public class InputGlobalManager : MonoBehaviour
{

    private GeneralManager generalManager;

    private Dictionary<GeneralManager.PlayerNumber, InputController> controllers = new Dictionary<GeneralManager.PlayerNumber, InputController>();

    private void Awake()
    {
        controllers.Add(GeneralManager.PlayerNumber.Player1,createController(GeneralManager.PlayerNumber.Player1));
        controllers.Add(GeneralManager.PlayerNumber.Player2,createController(GeneralManager.PlayerNumber.Player2));
    }

    private InputController createController(GeneralManager.PlayerNumber player)
    {
        InputController playerController = new InputController();
        foreach (KeyValuePair<TouchDisplay.Touch,KeyCode> input in GetAllInputs(player)) 
        {
            // The lambda captures player and the current pair, so each button keeps its own touch;
            // GeneralManager.Instance must exist by the time a button is pressed.
            playerController.AddMethods(input.Value, () => GeneralManager.Instance.RepairCell(player, input.Key));
        }

        return playerController;
    }

    private Dictionary<TouchDisplay.Touch, KeyCode> GetAllInputs(GeneralManager.PlayerNumber player)
    {
        Dictionary<TouchDisplay.Touch, KeyCode> inputs = new Dictionary<TouchDisplay.Touch, KeyCode>();
        
        // Player1 uses joystick 1 buttons 0 to 3 for A, B, X and Y; any other player value gets
        // the same buttons on joystick 2.
        if (player == GeneralManager.PlayerNumber.Player1)
        {
            inputs.Add(TouchDisplay.Touch.A,Joystick1Button0);
            inputs.Add(TouchDisplay.Touch.B,Joystick1Button1);
            inputs.Add(TouchDisplay.Touch.X,Joystick1Button2);
            inputs.Add(TouchDisplay.Touch.Y,Joystick1Button3);
        }
        else
        {
            inputs.Add(TouchDisplay.Touch.A,Joystick2Button0);
            inputs.Add(TouchDisplay.Touch.B,Joystick2Button1);
            inputs.Add(TouchDisplay.Touch.X,Joystick2Button2);
            inputs.Add(TouchDisplay.Touch.Y,Joystick2Button3);
        }

        return inputs;
    }

    private void Update()
    {
        foreach (KeyValuePair<GeneralManager.PlayerNumber,InputController> inputController in controllers)
        {
            inputController.Value.Update();
        }
    }
}
