/*
 * Drives the player's SoldierController each frame from the touch-joystick axes and the camera
 * rig. Start ties the camera to this object, wires the weapon-change button and loads the saved
 * inventory; OnDestroy saves it again. EnableCarControl and EnablePlayerControl swap the on-screen
 * panels and the active camera between walking and driving the car of the current CarSeatEnter
 * interaction.
 */
using UnityEngine;

namespace CharacterSystem
{
    public class HumanInput : MonoBehaviour
    {
        SoldierController _soldier;
        iCharacterCamera _aimgetter; 

        public static HumanInput m_singleton;
        void Awake()
        {
            m_singleton = this;
        }
        void Start()
        {
            _aimgetter = CameraRig.m_singleton;
            CameraRig.m_singleton.target = transform;
            _soldier = GetComponent<SoldierController>();
            PlayerCanvas.singleton.WpnChangeBtn.onClick.AddListener(() =>
            {
                // Cycles the selected weapon with wrap-around: with three items, index 2 goes back
                // to 0.
                _soldier.weaponItem = (_soldier.weaponItem + 1) % _soldier.m_items.Count;
            });
            Input.simulateMouseWithTouches = false;
            _soldier.Load();
        }

        void EnableCarControl()
        {
            PlayerCanvas.singleton.CarControlPanel.SetActive(true);
            PlayerCanvas.singleton.gameObject.SetActive(false);
            RCCCarCamera rcccamera = CameraRig.m_singleton.GetComponent<RCCCarCamera>();
            // Both car methods cast the current interaction to CarSeatEnter and use its car.
            rcccamera.playerCar = (_soldier.m_curInteraction as CarSeatEnter).m_car.transform;
            (_soldier.m_curInteraction as CarSeatEnter).m_car.SetControlState(CarControl.ControlState.Player);
            rcccamera.enabled = true;
            CameraRig.m_singleton.enabled = false;
        }

        void EnablePlayerControl()
        {
            PlayerCanvas.singleton.CarControlPanel.SetActive(false);
            PlayerCanvas.singleton.gameObject.SetActive(true);
            RCCCarCamera rcccamera = CameraRig.m_singleton.GetComponent<RCCCarCamera>();
            rcccamera.enabled = false;
            (_soldier.m_curInteraction as CarSeatEnter).m_car.SetControlState(CarControl.ControlState.Empty);
            CameraRig.m_singleton.enabled = true;
        }

        void OnDestroy() 
        {
            _soldier.Save();
        }
        void Update()
        {

            _soldier.aim = _aimgetter.GetAimPoint();

            Vector3 myInput = new Vector3(ETCInput.GetAxis("Horizontal"), 0, ETCInput.GetAxis("Vertical"));
            // The camera's look direction is flattened onto the ground and turned by the stick
            // angle. For example, h 1 and v 0 give atan2 of 90 degrees, so the move points to the
            // camera's right. Dividing by 0.4 makes a deflection of 0.4 a unit-length move and a
            // full deflection of 1 a move of length 2.5.
            Vector3 move = Quaternion.AngleAxis(Mathf.Atan2(ETCInput.GetAxis("Horizontal"), ETCInput.GetAxis("Vertical")) * Mathf.Rad2Deg, Vector3.up) * Vector3.ProjectOnPlane(_aimgetter.GetLookDirection(), Vector3.up).normalized;
            _soldier.move = move * myInput.magnitude / 0.4f;
            _soldier.UniqueInput();
            // Interaction input runs only while the interaction reports this soldier can use it.
            if (_soldier.m_curInteraction != null && _soldier.m_curInteraction.CanInteract(_soldier))
            {
                _soldier.m_curInteraction.UniqueInput(_soldier);
            }
            CameraRig.m_singleton.target_blend = _soldier.m_mov.m_anim.GetFloat("AimIK");
            if (Input.GetKeyDown(KeyCode.M))
            {
                Shop.money += 1000;
            }
            if (Input.GetKeyDown(KeyCode.N))
            {
                // Removes 1000 but clamps at zero, so 500 becomes 0.
                Shop.money = Mathf.Clamp(Shop.money - 1000, 0, Shop.money);
            }
        }

    }
}
