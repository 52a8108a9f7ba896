/*
 * Holds login form input; both fields start empty and fail DataAnnotations validation until
 * filled, each with its own message.
 */
using System.ComponentModel.DataAnnotations;

namespace RuTIMS_GRM.Models;

public class LoginModel
{
    [Required(ErrorMessage = "Email/Username is required.")]
    public string Email { get; set; } = string.Empty;

    [Required(ErrorMessage = "Password is required.")]
    public string Password { get; set; } = string.Empty;
}
