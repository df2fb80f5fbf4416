using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(RectTransform))]
[DisallowMultipleComponent]
[AddComponentMenu("GeekyExtensions/GeekyToggle", 10),]

public sealed class GeekyToggle : MonoBehaviour, IPointerClickHandler
{
    private bool _isOn = true;
    public bool isOn
    {
        get
        {
            if (!keepState)
                return _isOn;

            // With keepState the getter reads the stored value, keyed by toggleID or by the object
            // name when toggleID is empty. The default of 1 means "on" when nothing is stored.
            int toggleState = PlayerPrefs.GetInt(toggleID.Length > 0 ? toggleID : gameObject.name, 1);
            _isOn = toggleState > 0;
            return _isOn;
        }
        set
        {
            _isOn = value;
            image.sprite = value ? toggleOn : toggleOff;

            if (keepState)
            {
                // An empty toggleID is filled with the object name, so FindToggleById can match
                // that name afterwards.
                toggleID = toggleID.Length > 0 ? toggleID : gameObject.name;
                PlayerPrefs.SetInt(toggleID, value ? 1 : 0);
            }
        }
    }

    public string toggleID;

    [Header("General settings")]
    [Tooltip("Set to true if toggle state needed to be kept between sessions. toggleID")]
    public bool keepState = true;

    [Header("Toggle sprites")]
    public Sprite toggleOn;
    public Sprite toggleOff;

    [Space(10)]
    public Button.ButtonClickedEvent onToggle;

    private Image image;

    void Awake()
    {
        // Without both sprites, image stays unassigned and the initial sprite is not shown.
        if (!toggleOn || !toggleOff)
        {
            Debug.LogError("Toggle state sprites are missing.");
            return;
        }

        image = GetComponent<Image>();
        image.sprite = isOn ? toggleOn : toggleOff;
    }


    public void OnPointerClick(PointerEventData eventData)
    {
        // The state is flipped and stored before listeners run, so onToggle handlers read the new
        // value.
        isOn = !isOn;
        onToggle.Invoke();
    }

	/// <summary>
	/// Find a GeekyToggle with a specific toggleID in the scene.
	/// </summary>
	/// <param name="id"> Search for GeekyToggle by toggleID (id)</param>
	/// <returns> GeekyToggle object with id as the toggleID</returns>
    public static GeekyToggle FindToggleById(string id)
    {
        // Returns the first match only. Toggles with duplicate ids are indistinguishable.
        GeekyToggle[] allToggles = FindObjectsOfType<GeekyToggle>();
        for (int i = 0; i < allToggles.Length; i++)
        {
            if (allToggles[i].toggleID == id)
                return allToggles[i];
        }
        Debug.LogWarning("No toggle with id: " + id);
        return null;
    }
}
