/*
 * Moves the shared CustomCursor selection between UI Selectables for a MoveDirection, or picks a
 * default, parent or child to select. Every helper reads and writes the single selection held by
 * CustomCursor.Instance through SetSelectedMenuElement. When nothing fits, a helper returns false
 * or leaves the selection unchanged. Directional moves use one of two strategies: siblings under a
 * GridLayoutGroup are scored by position, and other lists are walked by sibling index.
 * AcceptsCursorNavigation is the filter most helpers share for active, interactable and clickable
 * targets.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

public static class NavigationUtility {

	private static CustomCursor c { get { return CustomCursor.Instance; } }

	/// <summary>
	/// Returns false when nothing is selected. A GridLayoutGroup parent means the items sit in two
	/// dimensions, so position scoring is used and allowLoop is ignored. Any other parent is walked
	/// as a linear list.
	/// </summary>
	public static bool NavigateFromCurrent(MoveDirection dir, bool allowLoop = false) {
		if(null == c.selectedMenuElement) {
			return false;
		}
		var t = c.selectedMenuElement.transform;
		if(null != t.transform.parent.GetComponent<GridLayoutGroup>()) {
			return NavigateUsingScreenPosition(t, dir);
		}

		return NavigateUsingSiblingIndex(t, dir, allowLoop);
	}

	/// <summary>
	/// Chooses the sibling of t that lies most nearly along dir and closest to it, comparing
	/// localPosition, which all siblings share through one parent. Returns false for a null t or
	/// parent, for MoveDirection.None, or when no sibling lies ahead.
	/// </summary>
	public static bool NavigateUsingScreenPosition (Transform t, MoveDirection dir) {
		if (null == t) {
			return false;
		}

		var parent = t.parent;
		if (null == parent) {
			return false;
		}

		float bestScore = float.NegativeInfinity;
        float newScore = 0f;
        Vector3 dirVec;

		switch(dir) {
			case MoveDirection.Up:
				dirVec = Vector3.up;
				break;
			case MoveDirection.Right:
				dirVec = Vector3.right;
				break;
			case MoveDirection.Down:
				dirVec = Vector3.down;
				break;
			case MoveDirection.Left:
				dirVec = Vector3.left;
				break;
			default:
				return false;
		}
		dirVec = dirVec.normalized;

        Vector3 currPos = t.localPosition;

        Transform newSelection = null;

        foreach (Transform trans in t.parent) {
			if(trans == t) {
				continue;
			}
			// use only selectable items
			var sel = trans.GetComponent<Selectable>();
			if(null == sel || !sel.IsInteractable() || !AcceptsCursorNavigation(sel)) {
				continue;
			}
			// exclusions
            Navigation nav = sel.navigation;
            if (nav.mode == Navigation.Mode.None) {
                continue;
			}
            Vector3 currDirec = trans.localPosition - currPos;
            var d = Vector3.Dot(dirVec, currDirec);
            // Siblings level with or behind the current item are skipped, so an item exactly
            // beside it is never chosen when moving Up.
            if (d <= 0) {
                continue;
            }
            // dot / squared distance equals cos(angle) / distance, favouring near, well-aligned
            // items. Moving Right from (0,0), a sibling at (100,0) scores 100/10000 = 0.01 and
            // beats one at (200,0), which scores 200/40000 = 0.005. Because the test is strict >,
            // a tie keeps the earlier child.
            newScore = d / currDirec.sqrMagnitude;

            if (newScore > bestScore) {
                bestScore = newScore;
                newSelection = trans;
            }
        }
        if (null != newSelection) {
	        c.SetSelectedMenuElement(newSelection.gameObject);
            return true;
        }
        return false;
	}

	/// <summary>
	/// Steps one sibling at a time, backwards for Up and Left and forwards for every other
	/// direction. It selects the first child that passes AcceptsCursorNavigation. Without allowLoop
	/// it returns false at either end; with allowLoop it wraps around.
	/// </summary>
	public static bool NavigateUsingSiblingIndex(Transform listItem, MoveDirection dir, bool allowLoop = false) {

		if(null == listItem) {
			return false;
		}
		
		var menuItemSet = listItem.parent;
		if(null == menuItemSet) {
			return false;
		}

		var siblingCount = menuItemSet.childCount;
		if(siblingCount <= 1) {
			return false;
		}
		
		var currentIndex = listItem.GetSiblingIndex();
		var i = currentIndex;

		int direction = 1;
		if(dir == MoveDirection.Up || dir == MoveDirection.Left) {
			direction = -1;
		}
		do {
            i += direction;
			if(i < 0 && direction < 0) {
				if(allowLoop) {
					i = siblingCount - 1;
				} else {
					return false;
				}
			}
			else if(i >= siblingCount && direction > 0) {
				if(allowLoop) {
					i = 0;
				} else {
					return false;
				}
			}
			var go = listItem.parent.GetChild(i);
			var s = go.GetComponent<Selectable>();
			if(null != s && AcceptsCursorNavigation(s)) {
				c.SetSelectedMenuElement(go.gameObject);
				return true;
			}
        } while(i != currentIndex);
        
		return false;
	}

	/// <summary>
	/// The object must be active in the hierarchy and interactable, and an InteractiveMenuElement
	/// must also be clickable; navigation mode is not checked.
	/// </summary>
	public static bool AcceptsCursorNavigation(Selectable s) {
		if(null == s) {
			return false;
		}
		if(!s.gameObject.activeInHierarchy || !s.interactable) {
			return false;
		}
		var e=s as InteractiveMenuElement;
		if(e!=null && !e.isClickable) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Chooses a selection on entering the list under parent. It prefers an acceptable
	/// InteractiveMenuElement flagged isSelected, then the first acceptable InteractiveMenuElement,
	/// then the first active, enabled Selectable anywhere below parent; if none exists, the
	/// selection is cleared.
	/// </summary>
	public static void NavigateToDefaultInList(Transform parent) {
		if(null == parent) {
			return;
		}
        
		InteractiveMenuElement firstOption = null;
		foreach(Transform t in parent) {
			// An already selected direct child is kept. This check runs in child order, so an
			// earlier child flagged isSelected wins first.
			if(t.gameObject == c.selectedMenuElement) {
				return;
			}
			var sel=t.GetComponent<Selectable>();
			var menuElement=sel as InteractiveMenuElement;
			if(menuElement != null) {
				if(!AcceptsCursorNavigation(menuElement)) {
					continue;
				}
				if(menuElement.isSelected) {
					c.SetSelectedMenuElement(menuElement.gameObject);
					return;
				}
				if(null == firstOption) {
					firstOption = menuElement;
				}
			}
		}
		if(null != firstOption) {
			c.SetSelectedMenuElement(firstOption.gameObject);
			return;
		}
		var buttons = parent.GetComponentsInChildren<Selectable>(false);
		if(null != buttons && buttons.Length >= 1) {
			foreach(var b in buttons) {
				if(b.isActiveAndEnabled && null != b) {
					c.SetSelectedMenuElement(b.gameObject);
					return;
				}
			}
			c.SetSelectedMenuElement(null);
		}
		else {
			c.SetSelectedMenuElement(null);
		}
	}

	/// <summary>
	/// Selects the nearest ancestor Selectable that passes AcceptsCursorNavigation and clears its
	/// selection state if it is an InteractiveMenuElement. If no ancestor qualifies, the selection
	/// stays as it was.
	/// </summary>
	public static void NavigateBackToAnySelectableParent(Transform initialSelected) {
		for(var t=initialSelected.parent; null!=t; t =t.parent) {
			if(t.TryGetComponent(out Selectable s) && AcceptsCursorNavigation(s)) {
				var parent = s;
		        CustomCursor.Instance.SetSelectedMenuElement(parent.gameObject);
		        if(parent.TryGetComponent(out InteractiveMenuElement element)) {
		        	element.SetSelectionState(false);
		        }
		        return;
		    } 
		}
	}

	public static void NavigateBackToParent(InteractiveMenuElement parent) {
		CustomCursor.Instance.SetSelectedMenuElement(parent.gameObject);
		parent.SetSelectionState(false);
	}

    /// <summary>
    /// Among all Selectables under parent, selects the one whose center lies most nearly along
    /// moveDirection from the edge of the current selection. Scoring matches
    /// NavigateUsingScreenPosition but is done in world space. If none lies ahead, the selection is
    /// unchanged.
    /// </summary>
    public static void NavigateToAnySelectableChild (Transform parent, MoveDirection moveDirection) {
        if (moveDirection == MoveDirection.None) {
            return;
        }

        GameObject selected = c.selectedMenuElement;

        var selectedT = selected.transform;

        // The direction is rotated into world space to measure candidates. It is then rotated back
        // into the selected rect's local space to find the edge point the search starts from.
        Vector3 vecFromCenter = selectedT.rotation * VectorForMoveDir(moveDirection);
        vecFromCenter = vecFromCenter.normalized;
        Vector3 vecInSelectedSpace = Quaternion.Inverse(selectedT.rotation) * vecFromCenter;
        Vector3 point = selectedT.TransformPoint(GetPointOnRectEdge(selectedT as RectTransform, vecInSelectedSpace));

        float winnerScore = float.NegativeInfinity;
        float fallbackWinnerScore = float.NegativeInfinity;
        float score = 0f;
        bool usingFallback = false;

        Selectable winner = null;
        Selectable fallbackWinner = null;
        foreach (Selectable s in parent.GetComponentsInChildren<Selectable>()) {
            if (s.gameObject == selected) {
                continue;
            }
            if (!s.IsInteractable()) {
                continue;
            }
            var navMode = s.navigation;
            if (navMode.mode == Navigation.Mode.None) {
                continue;
            }

            var rect = s.transform as RectTransform;
            Vector3 centerPoint = rect != null ? (Vector3)rect.rect.center : Vector3.zero;
            Vector3 vecToCenter = s.transform.TransformPoint(centerPoint) - point;
            float dotProduct = Vector3.Dot(vecFromCenter, vecToCenter);

            if (usingFallback && dotProduct < 0) {
                // if we're going backwards, we're using the fallback strategy
                // of getting the biggest angle while still collecting priority
                // on moving toward that most closely matching the vector
                // first by choosing the smallest distance with a matching
                // direction vector
                score = (-dotProduct) * vecToCenter.sqrMagnitude;
                if (score > fallbackWinnerScore) {
                    fallbackWinnerScore = score;
                    fallbackWinner = s;
                }
            }
            else if (dotProduct > 0) {
                // otherwise, we're using the preferred option of the closest
                // selectable directly along our desired vector
                score = dotProduct / vecToCenter.sqrMagnitude;
                if (score > winnerScore) {
                    winnerScore = score;
                    winner = s;
                }
            }
        }
        if (usingFallback && null == winner) {
            winner = fallbackWinner;
        }
        if (null != winner) {
	        c.SetSelectedMenuElement(winner.gameObject);
        }
    }

    public static Vector3 VectorForMoveDir(MoveDirection moveDirection ) {
    	switch(moveDirection) {
    		case MoveDirection.Down:
    			return Vector3.down;
    		case MoveDirection.Up:
    			return Vector3.up;
    		case MoveDirection.Left:
                return Vector3.left;
            case MoveDirection.Right:
                return Vector3.right;
    	}
		return Vector3.zero;
    }
    
    /// <summary>
    /// Returns the local point where a ray from the rect's center along dir meets its border, by
    /// scaling dir so its larger component is 1. For a 200x100 rect centered at the origin, (1,0)
    /// gives (100,0), and (0.6,0.8) becomes (0.75,1), giving (75,50) on the top edge.
    /// </summary>
    private static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir) {
        if (rect == null) {
            return Vector3.zero;
        }
        if (dir != Vector2.zero) {
            dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
        }
        dir = rect.rect.center + Vector2.Scale(rect.rect.size, dir * 0.5f);
        return dir;
    }    

	/// <summary>
	/// If neither option passes AcceptsCursorNavigation, returns false and leaves the selection
	/// alone.
	/// </summary>
	public static bool TryMove(Selectable firstOption, Selectable secondOption = null) {
		if(null != firstOption && AcceptsCursorNavigation(firstOption)) {
			c.SetSelectedMenuElement(firstOption.gameObject);
			return true;
		}
		if(null != secondOption && AcceptsCursorNavigation(secondOption)) {
			c.SetSelectedMenuElement(secondOption.gameObject);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Left moves onto the toggle and Right onto the row element. Any other direction, None
	/// included, steps through the row's siblings without wrapping.
	/// </summary>
	public static void NavigateWithinCheckboxItem(InteractiveMenuElement menuElement, MoveDirection moveDirection, ToggleClickDetector toggle) {
		if(moveDirection == MoveDirection.Left) {
			CustomCursor.Instance.SetSelectedMenuElement(toggle.gameObject);
			return;
		}
        if (moveDirection == MoveDirection.Right) {
            CustomCursor.Instance.SetSelectedMenuElement(menuElement.gameObject);
            return;
        }
        NavigateUsingSiblingIndex(menuElement.transform, moveDirection, false);
        // Whatever is selected afterwards, whether or not the move succeeded, is snapped into view
        // in its enclosing ScrollRect.
        var selected = CustomCursor.Instance.selectedMenuElement;
        if(null != selected) {
            var s = selected.GetComponentInParent<ScrollRect>();
            if(null != s) {
                MenuUtility.SnapToItem(selected.transform, s);
            }
        }
    }

    /// <summary>
    /// Comparison is by GameObject, so any component on the selected object matches.
    /// </summary>
    public static bool IsSelected(MonoBehaviour testComponent) {
        if(null == testComponent || null == c.selectedMenuElement) {
    		return false;
    	}
    	return testComponent.gameObject == c.selectedMenuElement;
    }
}
