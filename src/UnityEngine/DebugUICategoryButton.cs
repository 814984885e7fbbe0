/*
 * Groups action-button GameObjects into pages of at most m_maxActionsPerPage and shows one page at
 * a time in a sub panel. OpenClose toggles the panel and, on opening, shows only page 0. Add
 * always fills the last page and starts a new one when it is full. ChangePage moves at most one
 * page per call and returns the resulting index.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
	public class DebugUICategoryButton : MonoBehaviour
	{
        public Transform m_SubPanelTransform;
		
		[SerializeField] 
		private Text m_nameLabel;

		private List<List<GameObject>> m_actionButtons;

		public bool m_IsOpen;
		private int m_currentPage;

		private int m_maxActionsPerPage;

		private GameObject m_pager;

        void Awake()
        {
			m_actionButtons = new List<List<GameObject>>();
			// Page 0 must exist before Add indexes m_actionButtons.
			m_actionButtons.Add(new List<GameObject>());
		}

        public void Initialize(string categoryName, int maxActionsPerPage)
        {
			m_nameLabel.text = categoryName;
			m_maxActionsPerPage = maxActionsPerPage;
		}

		public void Add(GameObject actionButton)
        {
			// While filling, m_currentPage points at the last page. For example, with a maximum of
			// 3, the fourth button starts page 1.
			if (m_actionButtons[m_currentPage].Count >= m_maxActionsPerPage)
            {
				m_actionButtons.Add(new List<GameObject>());
				m_currentPage++;
			}
			m_actionButtons[m_currentPage].Add(actionButton);
        }

		public void OpenClose()
        {
			m_IsOpen = !m_IsOpen;
			m_SubPanelTransform.gameObject.SetActive(m_IsOpen);
			if (m_IsOpen)
            {
				InitFirstPage();
			}
        }

		public int ChangePage(int direction)
        {
			// With a single page, or a direction of 0, the call returns 0 and no visibility
			// changes.
			if (m_actionButtons.Count <= 1 || direction == 0)
            {
				return 0;
            }
			int newPage = m_currentPage;
			// Only −1 and 1 move the page; other values and the first or last edge leave it
			// unchanged.
			if (direction == -1 && m_currentPage > 0)
			{
				newPage--;
			}
			else if (direction == 1 && m_currentPage < m_actionButtons.Count - 1)
			{
				newPage++;
			}

			if (newPage == m_currentPage)
            {
				return m_currentPage;
            }

			foreach (GameObject actionButton in m_actionButtons[m_currentPage])
            {
				actionButton.SetActive(false);
			}

			foreach (GameObject actionButton in m_actionButtons[newPage])
			{
				actionButton.SetActive(true);
			}

			m_currentPage = newPage;
			return m_currentPage;
        }

		private void InitFirstPage()
        {
			m_currentPage = 0;
			for (int i = 0; i < m_actionButtons.Count; i++)
			{
				foreach (GameObject actionButton in m_actionButtons[i])
				{
					// Only buttons on page 0 stay active; every other page is hidden.
					actionButton.SetActive(i == m_currentPage);
				}
			}
		}
	}
}
