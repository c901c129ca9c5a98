/*
 * Adds nothing to TaskManager; it only gives it a distinct type.
 */
using UnityEngine;
using BrabeMex.Tasks;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class CarpentryQuiz_2_1 : TaskManager
    {
        
    }
}
