using System;
using System.Collections.Generic;

namespace Cognex.PLCDirect
{
    public class MovingAverage
    {
        private readonly int _k;
        private readonly double[] _values;

        private int _index;
        private double _sum;
        private double _average;

        private bool initialized;

        public MovingAverage(int sampleCount)
        {
            _k = sampleCount;
            _values = new double[sampleCount];
        }

        public double Update(double nextInput)
        {
            lock (_values)
            {
                if (!initialized)
                {
                    for (int i = 0; i < _k; ++i)
                    {
                        _values[i] = nextInput;
                        _sum += nextInput;
                    }
                    initialized = true;
                }
                else
                {
                    _sum = _sum - _values[_index] + nextInput;
                    _values[_index] = nextInput;
                    _index = (_index + 1) % _k;
                }

                _average = (_sum / _k);
                return _average;
            }
        }

        public double Average => _average;

        public double[] Values
        {
            get
            {
                lock (_values)
                {
                    double[] val = new double[_k];
                    Array.Copy(_values, val, _k);
                    return val;
                }
                
            }
        }

        public Dictionary<int, int> GetHistogram(double[] vals, double step)
        {
            var dict = new Dictionary<int, int>();
            for (int i = 0; i < vals.Length; i++)
            {
                int bucket = (int)Math.Floor(vals[i] / step);
                if (!dict.ContainsKey(bucket))
                {
                    dict.Add(bucket, 1);
                }
                else
                {
                    dict[bucket]++;
                }
            }
            return dict;
        }
    }
}
