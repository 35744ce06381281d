// Stand-in for Unity's Selectable: interactable state, selection states and their transitions, and navigation between selectables.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        private Mode m_Mode;
        private Selectable m_SelectOnUp;
        private Selectable m_SelectOnDown;
        private Selectable m_SelectOnLeft;
        private Selectable m_SelectOnRight;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }

        public static Navigation defaultNavigation { get { return new Navigation { m_Mode = Mode.Automatic }; } }
    }

    [Serializable]
    public struct SpriteState
    {
        private Sprite m_HighlightedSprite;
        private Sprite m_PressedSprite;
        private Sprite m_DisabledSprite;

        public Sprite highlightedSprite { get { return m_HighlightedSprite; } set { m_HighlightedSprite = value; } }
        public Sprite pressedSprite { get { return m_PressedSprite; } set { m_PressedSprite = value; } }
        public Sprite disabledSprite { get { return m_DisabledSprite; } set { m_DisabledSprite = value; } }
    }

    [Serializable]
    public class AnimationTriggers
    {
        private string m_NormalTrigger = "Normal";
        private string m_HighlightedTrigger = "Highlighted";
        private string m_PressedTrigger = "Pressed";
        private string m_DisabledTrigger = "Disabled";

        public string normalTrigger { get { return m_NormalTrigger; } set { m_NormalTrigger = value; } }
        public string highlightedTrigger { get { return m_HighlightedTrigger; } set { m_HighlightedTrigger = value; } }
        public string pressedTrigger { get { return m_PressedTrigger; } set { m_PressedTrigger = value; } }
        public string disabledTrigger { get { return m_DisabledTrigger; } set { m_DisabledTrigger = value; } }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }

        // The enabled selectables, the candidates of automatic navigation.
        private static readonly List<Selectable> s_List = new List<Selectable>();

        static Selectable()
        {
            Engine.WorldReset += () => s_List.Clear();
        }

        private Navigation m_Navigation = Navigation.defaultNavigation;
        private Transition m_Transition = Transition.ColorTint;
        private SpriteState m_SpriteState;
        private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
        private bool m_Interactable = true;
        private Graphic m_TargetGraphic;

        private SelectionState m_CurrentSelectionState;
        private bool isPointerInside;
        private bool isPointerDown;
        private bool hasSelection;

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
        public Animator animator { get { return GetComponent<Animator>(); } }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                    return;
                // Turning it off here leaves the object selected, whereas Unity's Selectable also
                // clears the event system's selection when this was the selected object.
                m_Interactable = value;
                InternalEvaluateAndTransitionToSelectionState(false);
            }
        }

        protected SelectionState currentSelectionState { get { return m_CurrentSelectionState; } }

        /// <summary>Interactable, and no CanvasGroup above it forbids interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            // This walks every ancestor on each call, whereas Unity's Selectable stops at a
            // CanvasGroup with ignoreParentGroups set and caches the answer when the groups
            // change.
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                        return false;
                }
            }
            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_List.Add(this);
            m_CurrentSelectionState = hasSelection ? SelectionState.Highlighted : SelectionState.Normal;
            InternalEvaluateAndTransitionToSelectionState(true);
        }

        protected override void OnDisable()
        {
            s_List.Remove(this);
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            if (m_Transition == Transition.SpriteSwap && image != null)
                image.overrideSprite = null;
            TriggerAnimation(m_AnimationTriggers.normalTrigger);
            base.OnDisable();
        }

        /// <summary>Makes this the selected object of the current event system.</summary>
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        protected bool IsPressed()
        {
            if (!IsActive())
                return false;
            return isPointerInside && isPointerDown;
        }

        protected bool IsPressed(BaseEventData eventData) { return IsPressed(); }

        protected bool IsHighlighted(BaseEventData eventData)
        {
            if (!IsActive() || IsPressed())
                return false;
            return hasSelection || isPointerInside;
        }

        private void UpdateSelectionState(BaseEventData eventData)
        {
            if (IsPressed(eventData))
                m_CurrentSelectionState = SelectionState.Pressed;
            else if (IsHighlighted(eventData))
                m_CurrentSelectionState = SelectionState.Highlighted;
            else
                m_CurrentSelectionState = SelectionState.Normal;
        }

        private void EvaluateAndTransitionToSelectionState(BaseEventData eventData)
        {
            // Unity's Selectable also returns here while not interactable. This stub still updates
            // the state then, though the transition shows Disabled either way.
            if (!IsActive())
                return;
            UpdateSelectionState(eventData);
            InternalEvaluateAndTransitionToSelectionState(false);
        }

        private void InternalEvaluateAndTransitionToSelectionState(bool instant)
        {
            var state = m_CurrentSelectionState;
            if (IsActive() && !IsInteractable())
                state = SelectionState.Disabled;
            DoStateTransition(state, instant);
        }

        /// <summary>Shows the state: a sprite swap on the image or an animator trigger (colour tints draw nothing here).</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy)
                return;
            if (m_Transition == Transition.SpriteSwap && image != null)
            {
                switch (state)
                {
                    case SelectionState.Highlighted: image.overrideSprite = m_SpriteState.highlightedSprite; break;
                    case SelectionState.Pressed: image.overrideSprite = m_SpriteState.pressedSprite; break;
                    case SelectionState.Disabled: image.overrideSprite = m_SpriteState.disabledSprite; break;
                    default: image.overrideSprite = null; break;
                }
            }
            else if (m_Transition == Transition.Animation)
            {
                switch (state)
                {
                    case SelectionState.Highlighted: TriggerAnimation(m_AnimationTriggers.highlightedTrigger); break;
                    case SelectionState.Pressed: TriggerAnimation(m_AnimationTriggers.pressedTrigger); break;
                    case SelectionState.Disabled: TriggerAnimation(m_AnimationTriggers.disabledTrigger); break;
                    default: TriggerAnimation(m_AnimationTriggers.normalTrigger); break;
                }
            }
        }

        private void TriggerAnimation(string trigger)
        {
            var anim = animator;
            if (m_Transition != Transition.Animation || anim == null || !anim.isActiveAndEnabled || string.IsNullOrEmpty(trigger))
                return;
            anim.ResetTrigger(m_AnimationTriggers.normalTrigger);
            anim.ResetTrigger(m_AnimationTriggers.highlightedTrigger);
            anim.ResetTrigger(m_AnimationTriggers.pressedTrigger);
            anim.ResetTrigger(m_AnimationTriggers.disabledTrigger);
            anim.SetTrigger(trigger);
        }

        /// <summary>The nearest enabled, interactable, navigable selectable in world direction dir.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // Distances run from this object's position to each candidate's position, whereas
            // Unity's Selectable measures from the edge of this rect that faces dir to the centre
            // of each candidate's rect.
            var pos = transform.position;
            float maxScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (var sel in s_List)
            {
                if (sel == this || sel == null)
                    continue;
                if (!sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None)
                    continue;
                var toSel = sel.transform.position - pos;
                float dot = Vector3.Dot(dir, toSel);
                if (dot <= 0)
                    continue;
                // Favours objects close by and straight ahead.
                float score = dot / toSel.sqrMagnitude;
                if (score > maxScore)
                {
                    maxScore = score;
                    best = sel;
                }
            }
            return best;
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
                return m_Navigation.selectOnLeft;
            // Uses world left as it stands, whereas Unity's Selectable rotates the direction by
            // this object's rotation first; the same holds for the other three directions.
            if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0)
                return FindSelectable(Vector3.left);
            return null;
        }

        public virtual Selectable FindSelectableOnRight()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
                return m_Navigation.selectOnRight;
            if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0)
                return FindSelectable(Vector3.right);
            return null;
        }

        public virtual Selectable FindSelectableOnUp()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
                return m_Navigation.selectOnUp;
            if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0)
                return FindSelectable(Vector3.up);
            return null;
        }

        public virtual Selectable FindSelectableOnDown()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
                return m_Navigation.selectOnDown;
            if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0)
                return FindSelectable(Vector3.down);
            return null;
        }

        private void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive())
                eventData.selectedObject = sel.gameObject;
        }

        /// <summary>Selects the selectable found in the move's direction.</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            EvaluateAndTransitionToSelectionState(eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            isPointerDown = false;
            EvaluateAndTransitionToSelectionState(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            EvaluateAndTransitionToSelectionState(eventData);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            EvaluateAndTransitionToSelectionState(eventData);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            EvaluateAndTransitionToSelectionState(eventData);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            EvaluateAndTransitionToSelectionState(eventData);
        }
    }
}
