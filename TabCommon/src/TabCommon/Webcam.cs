/*
 * Pairs a webcam's display name with its URL.
 */
namespace TabCommon;

public class Webcam
{
    public string Name { get; set; }
    public string Url { get; set; }
}
