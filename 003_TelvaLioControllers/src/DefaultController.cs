/*
 * Serves the Index action by rendering the view named after the action.
 */
using Microsoft.AspNetCore.Mvc;
using System;

namespace TelvaLio.Controllers
{
    public class DefaultController
        : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
    }
}
