# Built-in transform "Symmetric Moving Average": each output value is the mean of the input value
# and the HALF_WINDOW values on either side of it (fewer at the ends), so every stream keeps its
# times and length. It takes no parameters.
import json

HALF_WINDOW = 2


def get_info_json():
    return json.dumps({
        "description": "Smooths each input stream with a symmetric moving average over "
                       + str(2 * HALF_WINDOW + 1) + " samples",
        "input_contract": []
    })


def transform(sensors, parameters_json):
    # sensors maps each stream name to [times, values]; the result has the same form.
    result = {}
    for name in sensors.Keys:
        times = [int(t) for t in sensors[name][0]]
        values = [float(v) for v in sensors[name][1]]
        smoothed = []
        for i in range(len(values)):
            window = values[max(0, i - HALF_WINDOW):i + HALF_WINDOW + 1]
            smoothed.append(sum(window) / len(window))
        result[str(name)] = [times, smoothed]
    return result
