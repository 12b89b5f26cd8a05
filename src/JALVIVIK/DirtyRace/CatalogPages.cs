/*
 * Base for every catalog page. Catalog.AddPage sets its catalog, CanvasGroup, printed page number
 * and templates, and subclasses use the helpers here to clone templates and to read layout values
 * from named children. FindFocus puts focus on the page's first Button.
 */
namespace JALVIVIK.DirtyRace
{
	using UnityEngine;
	using UnityEngine.UI;

	public class CatalogPage : MonoBehaviour
	{
		#region public fields
		[HideInInspector]
		public Catalog catalog;

		public CanvasGroup canvasGroup;
		#endregion

		#region public properties
		/// <summary>
		/// Write-only: sets every descendant Text named PageNumber to the value.
		/// </summary>
		public int pageNumber
		{
			set
			{
				var texts = gameObject.GetComponentsInChildren<UnityEngine.UI.Text>();

				for (int i = 0; i < texts.Length; i++)
				{
					var text = texts[i];

					if (text.name == "PageNumber")
					{
						text.text = value.ToString();
					}
				}
			}
		}

		private Transform m_templates;
		public Transform templates
		{
			get
			{
				return m_templates;
			}

			set
			{
				m_templates = value;
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Clones the first template with this name under parent, keeps its local layout and
		/// activates the clone, since Catalog keeps the template container inactive. Returns null
		/// when no template matches.
		/// </summary>
		public GameObject GetObject(string objName, Transform parent)
		{
			foreach (var item in templates)
			{
				var tr = (Transform)item;

				if (tr.name == objName)
				{
					GameObject copy = GameObject.Instantiate(tr.gameObject);

					copy.name = objName;

					copy.transform.SetParent(parent, false);

					copy.SetActive(true);

					return copy;
				}
			}

			return null;
		}

		public Vector2 GetPostition(string objName)
		{
			// Find with a plain name searches only direct children; a missing child or
			// RectTransform gives (0, 0).
			Transform first = this.transform.Find(objName);

			if(first == null)
			{
				return Vector2.zero;
			}
				
			RectTransform rect = first.gameObject.GetComponent<RectTransform>();

			if (rect == null)
			{
				return Vector2.zero;
			}

			return rect.anchoredPosition;
		}

		public float GetHeight(string objName)
		{
			Transform first = this.transform.Find(objName);

			if (first == null)
			{
				return 0.0F;
			}

			RectTransform rect = first.gameObject.GetComponent<RectTransform>();

			if (rect == null)
			{
				return 0.0F;
			}

			return rect.sizeDelta.y;
		}

		public bool FindFocus()
		{
			// Only Buttons on active objects are returned by default, so the first one in
			// hierarchy order gets focus; returns false when there is none.
			var buttons = this.transform.GetComponentsInChildren<Button>();

			if (buttons.Length != 0)
			{
				FocusManager.Instance.SetFocus(buttons[0].gameObject);

				return true;
			}

			return false;
		}
		#endregion
	}
}
