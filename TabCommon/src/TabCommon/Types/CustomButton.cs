using Newtonsoft.Json;

namespace TabCommon.Types;

/// <summary>
/// Root of the custom button configuration: groups of buttons.
/// </summary>
public class CustomButtonConfig
{
    public List<CustomGroup> Groups { get; set; } = new List<CustomGroup>();
}

/// <summary>
/// An optic group of buttons of one building
/// </summary>
public class CustomGroup
{
    /// <summary>
    /// Name of the building
    /// </summary>
    public string Name { get; set; } = "";

    /// <summary>
    /// Buttons of the building
    /// </summary>
    public List<CustomButton> Buttons { get; set; } = new List<CustomButton>();
}

/// <summary>
/// A client-model of the webapi model <see cref="CustomButtonResource"/>
/// </summary>
public class CustomButton
{
    /// <summary>
    /// Id of the button
    /// </summary>
    [JsonProperty("Index")]
    public int ID { get; set; } = -1;

    /// <summary>
    /// Name of the button
    /// </summary>
    [JsonProperty("Title")]
    public string Title { get; set; } = "";

    /// <summary>
    /// Btype of the button (e.g Switch => on/off) 
    /// </summary>
    [JsonProperty("ButtonTypeInt")]
    public int ButtonTypeInt { get; set; }

    /// <summary>
    /// Same value as ButtonTypeInt viewed as the enum. Numbers that are not defined are kept as
    /// they are, not checked.
    /// </summary>
    public ButtonType ButtonType
    {
        get => (ButtonType)ButtonTypeInt;
        // Setting it writes ButtonTypeInt, so the JSON keeps the number.
        set => ButtonTypeInt = (int)value;
    }

    /// <summary>
    /// Time radius in seconds which the button should stay activated before reset
    /// </summary>
    [JsonProperty("ButtonTimeInt")]
    public int Time { get; set; }

    /// <summary>
    /// Does this button require a pin for press
    /// </summary>
    [JsonProperty("pin_required")]
    public bool PinRequired { get; set; }

    /// <summary>
    /// legacy json field
    /// </summary>
    [JsonProperty("pin_requiered")]
    private bool LegacyPinRequiered { set => PinRequired = value; }
}

/// <summary>
/// A client-model of the webapi model <see cref="StateResource"/>
/// Is required in combination with the custom button data
/// </summary>
public class CustomButtonState
{
    /// <summary>
    /// Id of the button
    /// </summary>
    [JsonProperty("Index")]
    public int Index { get; set; }

    /// <summary>
    /// Title of the button
    /// </summary>
    [JsonProperty("Title")]
    public string Title { get; set; } = "";

    /// <summary>
    /// State of the backend led of the button
    /// </summary>
    [JsonProperty("led")]
    public bool Led { get; set; }

    /// <summary>
    /// State of the bakcend state-switch of the button
    /// </summary>
    [JsonProperty("buttonstate")]
    public bool ButtonState { get; set; }

    /// <summary>
    /// The max time radius that this buttons needs to stay pressed
    /// </summary>
    [JsonProperty("time")]
    public int Time { get; set; }

    /// <summary>
    /// The remaining time radius that the button has to press
    /// </summary>
    [JsonProperty("remaining_time")]
    public int RemainingTime { get; set; }
}
