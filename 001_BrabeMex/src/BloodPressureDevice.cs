/*
 * Turns a raw pressure reading into normalized values and broadcasts them through UnityEvents,
 * using the two pressure fields as reference points.
 */
using UnityEngine;
using UnityEngine.Events;

public class BloodPressureDevice : MonoBehaviour{
    public float diastolicPressure = 80; //rest value

    public float systolicPressure = 120; //active value

    public UnityEvent<float> onPressureChangeReturnSystolicNormalized;
    public UnityEvent<float> onPressureChangeReturnDiastolicNormalized;
    public UnityEvent<float> onPressureChangeReturnInDiastolicToSystolicRange;


    public void SetPressure(float pressure){
        // Unclamped: with systolic 120, a reading of 90 gives 0.75, and readings above systolic
        // give more than 1.
        onPressureChangeReturnSystolicNormalized?.Invoke(pressure/systolicPressure);
        // Maps diastolic to 0 and systolic to 1, then clamps: with 80 and 120, a reading of 90
        // gives 0.25 and 60 gives 0.
        onPressureChangeReturnInDiastolicToSystolicRange?.Invoke(Mathf.Clamp((pressure - diastolicPressure)/(systolicPressure - diastolicPressure), 0, 1));

    }
}
