/*
 * Turns the image by oneStepAngle every timeStep seconds, giving a ticking spinner. For example,
 * 30 degrees every 0.1 s makes a full turn in 1.2 s.
 */
using UnityEngine;

public class LoadingRotation : MonoBehaviour
{
    public RectTransform loadingImage;
    public float timeStep;
    public float oneStepAngle;

    private float _startTime;

    void Start()
    {
        _startTime = Time.time;
    }

    void Update()
    {
        if (!(Time.time - _startTime >= timeStep))
            return;

        Vector3 angle = loadingImage.localEulerAngles;
        angle.z += oneStepAngle;
        loadingImage.localEulerAngles = angle;
        _startTime = Time.time;
    }
}
