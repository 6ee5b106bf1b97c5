/*
 * Error payload: a message plus validation messages keyed by field.
 */
using System.Collections.Generic;

namespace Alsavex.WebApi.Models
{
  public class ErrorModel
  {
    public string Message { get; set; }
    public Dictionary<string, string[]> ModelState { get; set; }
  }
}
