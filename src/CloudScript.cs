using UnityEngine;

public class CloudScript : MonoBehaviour
{
    private float _speed;
    private float _xEnd;

    public void StartFloating(float speed, float xEnd)
    {
        _speed = speed;
        _xEnd = xEnd;
    }

    // Update is called once per frame
    private void Update()
    {
        transform.Translate(Vector3.right * (Time.deltaTime * _speed));

        // Destroy cloud when out of bounds
        if (transform.position.x > _xEnd) Destroy(gameObject);
    }
}
