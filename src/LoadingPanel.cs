/*
 * Picks a random background and tip sprite when the loading panel starts, and spins the loading
 * wheel every frame.
 */
using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : MonoBehaviour
{
    public Sprite[] LoadingBackgrounds;
    public Sprite[] LoadingTips;
    [SerializeField] private int SelectedBackground;
    [SerializeField] private int SelectedTip;
    public Image rBackground, rTip;
    public GameObject loadingWheel;
    public float loadingWheelSpinSpeed = 90;
    void Awake()
    {
        LogHandler.Log("LoadingPanel awake");
    }
    
    void Start()
    {
        RandomlySelectContent();
        SetRenderers();
    }
    
    public void RandomlySelectContent()
    {
        // Integer Random.Range excludes the upper bound, so an array of 3 sprites gives an index
        // from 0 to 2.
        SelectedBackground = Random.Range(0, LoadingBackgrounds.Length);
        SelectedTip = Random.Range(0, LoadingTips.Length);
    }

    public void SetRenderers()
    {
        rBackground.sprite = LoadingBackgrounds[SelectedBackground];
        rTip.sprite = LoadingTips[SelectedTip];
    }
    
    void Update()
    {
        // The wheel turns loadingWheelSpinSpeed degrees per second scaled by frame time, so 90
        // gives a quarter turn each second.
        loadingWheel.transform.Rotate(loadingWheel.transform.forward * -1.0f, loadingWheelSpinSpeed * Time.deltaTime);
    }
}
