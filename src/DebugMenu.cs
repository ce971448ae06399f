/*
 * Debug panel of sliders for car and handicap tuning: Start seeds each Setter's default from the
 * Blackboard race config where one exists, then initialises every Setter, which links its slider
 * and value label.
 */
using UnityEngine;

public class DebugMenu : MonoBehaviour {

    [System.Serializable]
    public class Setter {
        public GameObject node;
        [HideInInspector]
        public float val;
        public float defaultValue;
        /// <summary>
        /// Only max has an initializer; min defaults to 0.
        /// </summary>
        public float min, max = 1f;
        
        private Slider slider;
        private BravoText text;

        public void Init() {
            slider = node.transform.GetComponentInChildren<Slider>();
            text = node.transform.FindChild("valueTxt").GetComponent<BravoText>();

            slider.onSliderMoved += (_xPercent, _yPercent) => {
                // Example: min 0, max 2, slider at 0.5 gives val 1.
                val = min + (max - min) * _xPercent;
                text.SetText("" + val);
            };
            
            text.SetText("" + defaultValue);
            // Inverse of that mapping: default 0.5 in range 0 to 2 puts the slider at 0.25.
            slider.Set((defaultValue - min) / (max - min), 0f);
            val = defaultValue;
        }
    }

    public Setter speed;
    public Setter acceleration;
    public Setter handling;

    public Setter CPUspeed;
    public Setter CPUacceleration;
    public Setter CPUhandling;

    public Setter offset;
    public Setter hardPathOffset;
    
    public Setter minDist;
    public Setter minHandicap;

    public Setter maxDist;
    public Setter maxHandicap;

    public BoundingBoxButton goButton;
    
	void Start () {
        // Defaults must be assigned before Init applies them; the player rows read the same
        // cpuSettings values as the CPU rows.
        speed.defaultValue = Blackboard.Instance.raceConfig.cpuSettings.speed;
        acceleration.defaultValue = Blackboard.Instance.raceConfig.cpuSettings.accel;
        handling.defaultValue = Blackboard.Instance.raceConfig.cpuSettings.stiffness;

        CPUspeed.defaultValue = Blackboard.Instance.raceConfig.cpuSettings.speed;
        CPUacceleration.defaultValue = Blackboard.Instance.raceConfig.cpuSettings.accel;
        CPUhandling.defaultValue = Blackboard.Instance.raceConfig.cpuSettings.stiffness;

        offset.defaultValue = Blackboard.Instance.raceConfig.handicapSettings.handicapOffset;
        hardPathOffset.defaultValue = Blackboard.Instance.raceConfig.handicapSettings.hardPathOffset;

        minHandicap.defaultValue = Blackboard.Instance.raceConfig.handicapSettings.minHandicap;
        maxHandicap.defaultValue = Blackboard.Instance.raceConfig.handicapSettings.maxHandicap;
        
        speed.Init();
        acceleration.Init();
        handling.Init();

        CPUspeed.Init();
        CPUacceleration.Init();
        CPUhandling.Init();

        offset.Init();
        hardPathOffset.Init();
        
        // minDist and maxDist get no Blackboard value and keep their Inspector defaults.
        minDist.Init();
        minHandicap.Init();

        maxDist.Init();
        maxHandicap.Init();
    }
}
