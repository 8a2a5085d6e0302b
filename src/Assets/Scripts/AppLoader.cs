using UnityEngine;
using UnityEngine.SceneManagement;

// Script of the AppLoader scene: reads the devices' config, creates the RTA and EQ data, then opens MainScene
public class AppLoader : MonoBehaviour
{
    void Start()
    {
        JSONReader.instance.Initialize();
        JSONReader.instance.InitializeAllDevices();

        Persister.instance.InitInputRTAValues();
        Persister.instance.InitOutputRTAValues();
        Persister.instance.InitEQValues();

        Persister.instance.currentDeviceIndex = 0;
        Persister.instance.currentDevice = JSONReader.instance.devices[0];

        SceneManager.LoadScene("MainScene");
    }
}
