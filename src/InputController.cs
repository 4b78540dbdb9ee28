/*
 * Wraps Unity's legacy Input manager so other controllers never query axes or buttons directly:
 * axes pass through as read, button states come back as five-flag arrays in one shared order, and
 * both axes are folded into a single direction code.
 */
using UnityEngine;

public class InputController : Controller
{
    // —— Methods Implementations
    // ——————————————————————————
    public override void Init()
    {

    }

    // —————————— return value
    public float Horizontal()
    {
        return Input.GetAxis("Horizontal");
    }

    public float Vertical()
    {
        return Input.GetAxis("Vertical");
    }

    /// <summary>
    /// Flags stay true for as long as a button is held; the index order matches GetButtonsDown, so
    /// callers can read both arrays by the same position.
    /// </summary>
    public bool[] GetButtons()
    {
        return new bool[]{ Input.GetButton("Jump"), Input.GetButton("Fire1"), Input.GetButton("Fire2"), Input.GetButton("Fire3"), Input.GetButton("Cancel") };
    }

    // Returns an array with true/false flags (Space, CTRL, ALT, Left Shift, Escape)
    public bool[] GetButtonsDown()
    {
        return new bool[] { Input.GetButtonDown("Jump"), Input.GetButtonDown("Fire1"), Input.GetButtonDown("Fire2"), Input.GetButtonDown("Fire3"), Input.GetButtonDown("Cancel") };
    }

    // Checks the combined (Horizontal / Vertical) input axes and returns the number position of where the player is facing
    public int GetPosition()
    {
        // The zero checks below use exact equality, so a slightly off-centre stick falls into a
        // diagonal or side slot rather than neutral.
        float xAxis = Input.GetAxis("Horizontal");
        float yAxis = Input.GetAxis("Vertical");
        int number = 0;
        // Codes follow a keypad-like grid without its centre: the up row is 1–3 and the down row
        // is 6–8, left to right, while side-only input gives 4 or 5; for example, x 0.7 and y 0.7
        // gives 3.
        if (yAxis > 0)
        {
            if (xAxis < 0)
            {
                number = 1;
            }
            else if (xAxis == 0)
            {
                number = 2;
            }
            else if (xAxis > 0)
            {
                number = 3;
            }
        }
        else if (yAxis == 0)
        {
            if (xAxis < 0)
            {
                number = 4;
            }
            else if (xAxis == 0)
            {
                number = 0;
            }
            else if (xAxis > 0)
            {
                number = 5;
            }
        }
        else if (yAxis < 0)
        {
            if (xAxis < 0)
            {
                number = 6;
            }
            else if (xAxis == 0)
            {
                number = 7;
            }
            else if (xAxis > 0)
            {
                number = 8;
            }
        }
        return number;
    }
}
