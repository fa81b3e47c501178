using UnityEngine;

// класс с общей логикой перемещения объекта
public static class MotionHelper {

    // движение объекта по прямой
    public static bool LinearStep(ref Vector3 p_position, Vector3 p_target_position, float p_step) {
        // получаем направление
        var dir = (p_target_position - p_position).normalized;
        // определяем "новую" точку после "шага" в заданном направлении
        var next_position = p_position + dir * p_step;
        // определяем, не повернуло ли движение назад
        // A step that lands exactly on the target, or starts there, leaves no direction to the
        // target, which also counts as finished.
        bool finished = Vector3.Dot((p_target_position - next_position).normalized, dir) <= 0;
        // Snaps exactly onto the target, so overshoot never builds up.
        if (finished) {
            p_position = p_target_position;
        } else {
            p_position = next_position;
        }
        return finished;
    }
}
