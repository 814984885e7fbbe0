using UnityEngine;

/// <summary>
/// Class will rotate object to face the camera with a custom forward axis
/// </summary>
public class RotateToCamera : MonoBehaviour
{
    /// <summary>
    /// A 90-degree turn brings a side axis onto Z, for example +X onto +Z with -90 about Y.
    /// </summary>
    private const float DefaultAngle = 90; // Default angle to start user from forward axis rotation

    [SerializeField] private string m_cameraTag; // Used to find camera gameObject if not camera main
    [SerializeField] private UpdateType m_updateBehaviour; // Behaviour choice for when does update gameObject rotation
    [SerializeField] private Axis m_forwardAxis = Axis.PositiveZ; // Axis choice for the object forward
    [SerializeField, Range(-180f, 180f)] private float m_forwardAxisRotation; // rotation angle around forward axis
    /// <summary>
    /// 0 keeps the start rotation, 1 fully matches the camera, and 0.5 lands halfway between.
    /// </summary>
    [SerializeField, Range(0, 1)] private float m_rotationFactor = 1.0f; // Factor to interpolate between normal rotation and face camera rotation

    private Camera m_targetCamera; // Target camera to face
    private Transform m_transform; //Cached transform of gameObject
    /// <summary>
    /// Captured once in Awake, so repeated updates blend from the same start rather than
    /// compounding.
    /// </summary>
    private Quaternion m_startQuaternion; //To always starts with initial rotation

    private enum Axis { PositiveX, PositiveY, PositiveZ, NegativeX, NegativeY, NegativeZ }
    private enum UpdateType { OnStart, OnEnable, OnEveryFrame, OnManualCall }

    private void Awake()
    {
        m_transform = transform;
        m_startQuaternion = m_transform.rotation;

        // When Camera.main is also null, UpdateCamera does nothing.
        if (string.IsNullOrEmpty(m_cameraTag))
        {
            //Get camera main
            m_targetCamera = Camera.main;
            // Awake always applies the rotation once, whatever the update type; OnStart relies on
            // this call alone.
            UpdateCamera();
        }
        else
        {
            //Try to get camera with tag, else use camera main if not found
            var taggedGO = GameObject.FindGameObjectWithTag(m_cameraTag);

            if (taggedGO == null)
            {
                m_targetCamera = Camera.main;
                UpdateCamera();
                return;
            }

            // A tagged object without a Camera falls back to the main camera.
            m_targetCamera = taggedGO.GetComponent<Camera>();
            if (m_targetCamera == null)
                m_targetCamera = Camera.main;

            UpdateCamera();
        }
    }

    private void OnEnable()
    {
        if (m_updateBehaviour == UpdateType.OnEnable)
            UpdateCamera();
    }

    private void Update()
    {
        if (m_updateBehaviour == UpdateType.OnEveryFrame)
            UpdateCamera();
    }

    /// <summary>
    /// Call to manually update renderer
    /// </summary>
    public void CallUpdateCamera()
    {
        // This does nothing unless the update type is OnManualCall.
        if (m_updateBehaviour == UpdateType.OnManualCall)
            UpdateCamera();
    }

    private void UpdateCamera()
    {
        if (m_targetCamera != null)
        {
            // The object copies the camera's orientation, so its +Z points the way the camera
            // looks rather than toward the camera's position.
            var destinationQuaternion = m_targetCamera.transform.rotation;

            switch (m_forwardAxis)
            {
                case Axis.PositiveX:
                    // The right-most factor applies first: the axis correction moves the chosen
                    // axis onto Z, then the spin turns about that facing axis.
                    destinationQuaternion *= Quaternion.AngleAxis(-m_forwardAxisRotation, Vector3.forward);
                    destinationQuaternion *= Quaternion.AngleAxis(-DefaultAngle, Vector3.up);
                    break;
                case Axis.PositiveY:
                    destinationQuaternion *= Quaternion.AngleAxis(-m_forwardAxisRotation, Vector3.forward);
                    destinationQuaternion *= Quaternion.AngleAxis(DefaultAngle, Vector3.right);
                    break;
                case Axis.PositiveZ:
                    destinationQuaternion *= Quaternion.AngleAxis(-m_forwardAxisRotation, Vector3.forward);
                    break;
                case Axis.NegativeX:
                    destinationQuaternion *= Quaternion.AngleAxis(-m_forwardAxisRotation, Vector3.forward);
                    destinationQuaternion *= Quaternion.AngleAxis(DefaultAngle, Vector3.up);
                    break;
                case Axis.NegativeY:
                    destinationQuaternion *= Quaternion.AngleAxis(-m_forwardAxisRotation, Vector3.forward);
                    destinationQuaternion *= Quaternion.AngleAxis(-DefaultAngle, Vector3.right);
                    break;
                case Axis.NegativeZ:
                    //default is to always face camera starting with -Z forwardAxis
                    destinationQuaternion *= Quaternion.AngleAxis(-m_forwardAxisRotation, Vector3.forward);
                    destinationQuaternion *= Quaternion.AngleAxis(180, Vector3.up);
                    break;
            }

            destinationQuaternion = Quaternion.Slerp(m_startQuaternion, destinationQuaternion, m_rotationFactor);
            m_transform.rotation = destinationQuaternion;
        }
    }
}
