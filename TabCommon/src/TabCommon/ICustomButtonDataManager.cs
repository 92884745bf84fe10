/*
 * Contract for looking up one custom button's state by id and updating states from a list.
 */
using System.Collections.Generic;
using TabCommon.Types;

namespace TabCommon {

    public interface ICustomButtonDataManager {
        CustomButtonState GetState(int buttonId);
        void UpdateStates(List<CustomButtonState> states);
    }
}
