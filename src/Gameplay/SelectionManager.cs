/*
 * Turns mouse input into grid selection and character dragging. Each Update raycasts the pointer
 * against the Grid layer to track the hovered element and, while dragging, against the DragPlane
 * layer to move the dragged character. Click and hold events from InputsHandler select elements or
 * start and end drags. State lives in _selected, _hovered and _dragged, and the drag origin is
 * always the selected element. Materials and attack previews are delegated to GridManager and
 * stats display to GameHUDController; interaction is off from Start until
 * TogglePlayerInteraction(true) is called, and again while the shop menu is open.
 */
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.Core;
using Brisatix.BRAREVIO.UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Brisatix.BRAREVIO.Gameplay
{
    /// <summary>
    /// Manages the selection of grid elements and handles timely previews of movements and attack areas.
    /// </summary>
    public class SelectionManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake only if empty, so a later instance leaves the first in place; the getter
        /// falls back to a scene search.
        /// </summary>
        private static SelectionManager _instance;
        public static SelectionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindAnyObjectByType<SelectionManager>();
                }

                return _instance;
            }
            private set => _instance = value;
        }
        
        [Header("Settings")]
        [SerializeField, Range(1, 10000)] private float _maxRaycastDistance = 100f;
        
        private Camera _mainCamera;
        private LayerMask _gridLayerMask;
        private LayerMask _dragPlaneMask;
        
        private GridElement _selected;
        private GridElement _hovered;
        /// <summary>
        /// The character following the pointer; non-null only from OnDragStarted until
        /// OnDragStopped.
        /// </summary>
        private GameCharacter _dragged;

        private bool _enabled = true;

        private void Awake()
        {
            if (_instance == null)
                _instance = this;
            
            _mainCamera = Camera.main;
            _gridLayerMask = LayerMask.GetMask("Grid");
            _dragPlaneMask = LayerMask.GetMask("DragPlane");
        }

        private void Start()
        {
            // Interaction starts disabled; another component must call
            // TogglePlayerInteraction(true) before clicks or hover take effect.
            TogglePlayerInteraction(false);
        }

        private void OnEnable()
        {
            // Subscribes through the other singletons, so InputsHandler and ShopMenuController
            // must be findable when this component is enabled.
            InputsHandler.Instance.OnLeftMouseClicked += InputsHandler_OnLeftMouseClicked;
            InputsHandler.Instance.OnLeftMouseHeld += InputsHandler_OnLeftMouseHeld;
            
            ShopMenuController.Instance.OnMenuEnabled += ShopMenuController_OnMenuEnabled;
        }
        
        private void OnDisable()
        {
            // Null checks, because during teardown those objects may already be gone.
            if(InputsHandler.Instance != null)
            {
                InputsHandler.Instance.OnLeftMouseClicked -= InputsHandler_OnLeftMouseClicked;
                InputsHandler.Instance.OnLeftMouseHeld -= InputsHandler_OnLeftMouseHeld;
            }

            if(ShopMenuController.Instance != null)
                ShopMenuController.Instance.OnMenuEnabled -= ShopMenuController_OnMenuEnabled;
        }
        
        public void TogglePlayerInteraction(bool enable)
        {
            if (enable)
            {
                _enabled = true;
                return;
            }

            // A drag in progress is ended first using the current hover: over a valid element the
            // drop still completes, otherwise the character returns to its origin.
            if (_dragged != null)
            {
                OnDragStopped();
            }
            
            UnsetHovered();
            UnsetSelected();

            _enabled = false;
        }

        private void InputsHandler_OnLeftMouseClicked()
        {
            if (!_enabled) return;
            
            // A click selects only an occupied element; clicking an empty element or outside the
            // grid clears the selection.
            if (_hovered != null && _hovered.Character != null)
                SetSelected(_hovered);
            else
                UnsetSelected();
        }

        private void InputsHandler_OnLeftMouseHeld(bool started)
        {
            if (!_enabled) return;
            
            if(started)
                OnDragStarted();
            else
                OnDragStopped();
        }
        
        private void ShopMenuController_OnMenuEnabled(bool enabled)
        {
            TogglePlayerInteraction(!enabled);
        }

        private void OnDragStarted()
        {
            if (_hovered != null)
            {
                // Only characters on the Player grid or Bench can be dragged. Selecting the origin
                // here is what OnDragStopped relies on to know where the drag came from. Holding
                // over an empty or enemy element leaves the selection unchanged.
                if ((_hovered.GamePosition.GridOwner == GridOwnerType.Player || _hovered.GamePosition.GridOwner == GridOwnerType.Bench)
                    && _hovered.Character != null)
                {
                    // Start dragging content
                    _dragged = _hovered.Character;
                    SetSelected(_hovered);
                }
            }
            else
                UnsetSelected();
        }

        private void OnDragStopped()
        {
            if(_dragged == null)
                return;
            
            // Dropping outside the grid, back on the origin or on the enemy grid snaps the
            // character back to the selected element's position.
            if(_hovered == null || _hovered == _selected || _hovered.GamePosition.GridOwner == GridOwnerType.Enemy)
            {
                // Cannot drag characters to this position
                _dragged.transform.position = _selected.transform.position;
                _dragged = null;
            }
            else
            {
                // Check if the current grid element has no character, move the character
                if (_hovered.Character == null)
                {
                    // The character moves onto the empty element, which is then selected so the
                    // selection and preview follow it.
                    _dragged.MoveToGridPosition(_hovered, true);
                    _dragged = null;
                    
                    SetSelected(_hovered);
                }
                else
                {
                    // Swap characters position
                    GridManager.SwapCharacters(_selected, _hovered);
                    
                    _dragged = null;
                    SetSelected(_hovered);
                }
            }
        }

        private void Update()
        {
            if (!_enabled) return;
            
            // Hover is updated before the dragged character moves, and both use this same ray.
            Ray ray = _mainCamera.ScreenPointToRay(InputsHandler.Instance.MousePosition);
            
            HandleHoveredState(ray);
            HandleDrag(ray);
        }

        private void HandleHoveredState(Ray ray)
        {
            // A hit without a GridElement keeps the previous hover; only a complete miss clears
            // it.
            if (Physics.Raycast(ray, out RaycastHit hit, _maxRaycastDistance, _gridLayerMask))
            {
                if (hit.collider.gameObject.TryGetComponent(out GridElement gridElement))
                {
                    SetHovered(gridElement);
                }
            }
            else
            {
                UnsetHovered();
            }
        }
        
        private void HandleDrag(Ray ray)
        {
            if (_dragged == null) return;

            // When the ray misses the drag plane, the character stays where it was last placed.
            if (Physics.Raycast(ray, out RaycastHit hit, _maxRaycastDistance, _dragPlaneMask))
            {
                _dragged.transform.position = hit.point;
            }
        }

        private void UnsetSelected()
        {
            if(_selected == null)
                return;

            // Uses restorePreview true, so while the preview is still shown this element keeps its
            // preview colour until HidePreview repaints it.
            GridManager.Instance.SetMaterial(_selected, GridSelectionType.Unselected);
            // Cleared before HidePreview so that HidePreview repaints this element as Unselected
            // rather than Selected.
            GridManager.Instance.SetSelectedElement(null);
            _selected = null;
            HideCharacterStats();
            GridManager.Instance.HidePreview();
        }

        private void SetSelected(GridElement gridElement)
        {
            // Re-selecting the same element does nothing, so repeated clicks do not rebuild the
            // preview.
            if(gridElement == _selected) return;
            
            UnsetSelected();
            
            // Uses restorePreview false so the selected colour wins over any preview colour on
            // this element.
            GridManager.Instance.SetMaterial(gridElement, GridSelectionType.Selected, false);
            GridManager.Instance.SetSelectedElement(gridElement);
            _selected = gridElement;
            DisplayCharacterStats();
            // Always restore the preview from the active attack pattern when selecting another element
            GridManager.Instance.ActivatePreview(_selected.Character, _selected);
        }
        
        private void UnsetHovered()
        {
            if(_hovered == null)
                return;
            
            // Do not restore material if it's the selected item
            if(_hovered != _selected)
                GridManager.Instance.SetMaterial(_hovered, GridSelectionType.Unselected);
            
            _hovered = null;
            
            // Restore the preview from the active attack pattern when hovering another element or hovering anything else
            if (_dragged != null)
                GridManager.Instance.ActivatePreview(_dragged, _selected);
        }
        
        private void SetHovered(GridElement gridElement)
        {
            if(gridElement == _hovered) return;
            
            // Leaving the old element first means that during a drag the preview briefly returns
            // to the origin before being rebuilt at the new element below.
            UnsetHovered();
            _hovered = gridElement;

            // Do not display material if it's the selected item
            if (gridElement != _selected)
            {
                // Do not apply this effect on an enemy element while a character is being dragged
                if(_dragged == null || _hovered.GamePosition.GridOwner != GridOwnerType.Enemy)
                    GridManager.Instance.SetMaterial(gridElement, GridSelectionType.Hover, false);
            }
            
            // Restore the preview from the active attack pattern when hovering another element or hovering anything else
            if (_dragged != null)
                GridManager.Instance.ActivatePreview(_dragged, _hovered);
        }
        
        private void DisplayCharacterStats()
        {
            // An element without a character shows no stats view.
            if(_selected.Character != null)
                GameHUDController.Instance.ShowCharacterStatsView(_selected.Character);
        }
        
        private void HideCharacterStats()
        {
            GameHUDController.Instance.HideCharacterStatsView();
        }
    }
}
