/*
 * Turns touches on an on-screen joystick into two virtual axes for CrossPlatformInputManager. A
 * press moves the base so that the touch lies within the handle radius. Dragging moves the handle
 * inside that radius, and release puts both back. Each step writes the handle offset divided by
 * the radius, a value from -1 to 1, to the axes registered in OnEnable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
using Debug = UnityEngine.Debug;

public class VirtualJoystick : MonoBehaviour, 
    IDragHandler,
    IPointerDownHandler,IPointerUpHandler
{
    public RectTransform joystickPanel;        //操作摇杆的背景面板
    public RectTransform joystickHandle;       //摇杆上的操作柄
    private Vector3 _joystickPanelInitPos;
    /// <summary>
    /// Set in Awake to half the panel width; handle offsets are clamped to it and then divided by
    /// it.
    /// </summary>
    private float _joystickHandleRadius;       //操作杆的半径

    public Canvas canvas;
    
    public string horizontalAxisName = "Horizontal";
    public string verticalAxisName = "Vertical";
    
    private CrossPlatformInputManager.VirtualAxis _horizontalVirtualAxis;
    private CrossPlatformInputManager.VirtualAxis _verticalVirtualAxis;
    
    void OnEnable()
    {
        // The axes take the inspector names at enable time, so change the names before the
        // component is enabled.
        _horizontalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(horizontalAxisName);
        CrossPlatformInputManager.RegisterVirtualAxis(_horizontalVirtualAxis);
        _verticalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(verticalAxisName);
        CrossPlatformInputManager.RegisterVirtualAxis(_verticalVirtualAxis);
    }
    
    void OnDisable()
    {
        // Remove takes both axes back out of the input manager, and the next OnEnable makes new
        // ones.
        _horizontalVirtualAxis.Remove();
        _verticalVirtualAxis.Remove();
    }

    void Awake()
    {
        _joystickPanelInitPos = joystickPanel.localPosition;
        // The starting panel position is kept so that OnPointerUp can put the base back.
        _joystickHandleRadius = joystickPanel.rect.width * 0.5f;
    }

    //操作杆拖动时处理
    public void OnDrag(PointerEventData eventData)
    {
        
        // The screen point is mapped through the canvas camera, so the canvas needs a world
        // camera.
        Vector3 clickPos = canvas.worldCamera.ScreenToWorldPoint(eventData.position);
       
        //操作杆的位置设置为Panel的子空间下的位置
        Vector3 joystickHandlePos = joystickPanel.InverseTransformPoint(clickPos);
        // Depth is dropped so that only the offset in the panel's plane counts toward the radius.
        joystickHandlePos.z = 0;

        //设置操作柄距中心点的距离不超过设定的半径
        Vector3 clampedHandlePos = Vector3.ClampMagnitude(joystickHandlePos, _joystickHandleRadius);
        joystickHandle.localPosition = clampedHandlePos;

        // Example: with radius 100, a handle at (50, -100) gives horizontal 0.5 and vertical -1.
        _horizontalVirtualAxis.Update(clampedHandlePos.x / _joystickHandleRadius);
        _verticalVirtualAxis.Update(clampedHandlePos.y / _joystickHandleRadius);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Vector3 clickPos = canvas.worldCamera.ScreenToWorldPoint(eventData.position);
        //操作杆的位置设置为Panel的子空间下的位置
        Vector3 joystickHandlePos = joystickPanel.InverseTransformPoint(clickPos);
        joystickHandlePos.z = 0;

        //设置操作柄距中心点的距离不超过设定的半径
        Vector3 clampedHandlePos = Vector3.ClampMagnitude(joystickHandlePos, _joystickHandleRadius);
        
        // 移动摇杆基座
        Vector3 offset = joystickHandlePos - clampedHandlePos;
        // The base moves by the part of the touch past the radius: a touch at (150, 0) with radius
        // 100 shifts it by (50, 0), and the handle ends at its edge.
        joystickPanel.localPosition += offset;
        
        // 移动操作杆
        joystickHandle.localPosition = clampedHandlePos;
        
        _horizontalVirtualAxis.Update(clampedHandlePos.x / _joystickHandleRadius);
        _verticalVirtualAxis.Update(clampedHandlePos.y / _joystickHandleRadius);
    }
    
    //操作杆抬起时处理
    public void OnPointerUp(PointerEventData eventData)
    {
        joystickHandle.localPosition = Vector3.zero;
        joystickPanel.localPosition = _joystickPanelInitPos;
        
        _horizontalVirtualAxis.Update(0);
        _verticalVirtualAxis.Update(0);
    }
}
