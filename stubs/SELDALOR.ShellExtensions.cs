using System;

namespace SELDALOR.ShellExtensions
{
}
