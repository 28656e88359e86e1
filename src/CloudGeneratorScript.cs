/*
 * Drifts randomly chosen cloud prefabs across the scene. Two clouds are placed anywhere within
 * ±xStartEnd at start. After 2 seconds, one cloud spawns at the left edge, and spawns repeat every
 * 5 to 24 whole seconds. Each cloud gets a random height, size and speed, and its CloudScript
 * removes it past +xStartEnd.
 */
using UnityEngine;

public class CloudGeneratorScript : MonoBehaviour
{
    [SerializeField] private GameObject[] clouds;
    [SerializeField] private float xStartEnd;

    // Start is called before the first frame update
    private void Start()
    {
        SpawnCloud(true);
        SpawnCloud(true);

        Invoke(nameof(AttemptSpawn), 2);
    }

    private void AttemptSpawn()
    {
        SpawnCloud();
        // The integer Random.Range excludes its maximum, so the delay is 5 to 24 seconds.
        Invoke(nameof(AttemptSpawn), Random.Range(5, 25));
    }

    private void SpawnCloud(bool first = false)
    {
        var cloud = Instantiate(clouds[Random.Range(0, clouds.Length)]);

        var ypos = Random.Range(0f, 4f);

        var size = Random.Range(0.8f, 1.5f);

        cloud.transform.position =
            new Vector3(first ? Random.Range(xStartEnd * -1, xStartEnd) : xStartEnd * -1, ypos);
        cloud.transform.localScale = new Vector2(size, size);

        var floatSpeed = Random.Range(0.25f, 1f);

        cloud.GetComponent<CloudScript>().StartFloating(floatSpeed, xStartEnd);
    }
}
