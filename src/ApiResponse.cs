/// <summary>
/// Holds the outcome parsed from the messaging service's reply text.
/// </summary>
public class ApiResponse
{
	public bool Success { get; set; }

	public string ErrorMessage { get; set; }
}
