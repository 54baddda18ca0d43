/*
 * Unity component whose ReopenNotebook call reopens the notebook window assigned in the Inspector,
 * and does nothing when no window is assigned.
 */
using UnityEngine;

namespace GalviVo.Game.GovernmentContracts
{
    public sealed class GovernmentContractNotebookButton
        : MonoBehaviour
    {
        [SerializeField]
        private GovernmentContractNotebookWindow _notebookWindow;

        public void ReopenNotebook()
        {
            if (_notebookWindow == null)
            {
                return;
            }

            _notebookWindow.Open();
        }
    }
}
