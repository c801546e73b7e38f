/*
 * Container that opens once on contact, swaps to its opened sprite and rolls an entry from the jar
 * drop table for the floor band.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sydavo.Role
{
    public class Jar : BaseObject
    {
        private SpriteRenderer renderer;

        private bool status { get; set; }

        private void Start()
        {
            renderer = GetComponent<SpriteRenderer>();
        }

        public override bool OnTrigger(RoleController _rc)
        {
            Open();
            return false;
        }
        
        private void Open()
        {
            if (status)
            {
                return;
            }
            status = true;
            renderer.sprite = Resources.Load<Sprite>(string.Format("Maps/Images/{0}0",renderer.sprite.name));

            // Floors 1 to 5 map to band 1, floors 6 to 10 to band 2, and so on.
            var idx = Mathf.CeilToInt(GameData.Instance().Floor / 5f);
            
            var ds = Parser.GetDrop(idx.ToString());
            List<int> array = ds.jar;
            
            // Each table entry owns a 10-wide slice of the roll: with 3 entries the roll is 1 to
            // 30, and 17 lands on entry 1.
            int randomProbability = UnityEngine.Random.Range(1, 10*array.Count + 1);
            int total = 0;
            int value = 0;
            for (int i = 0; i < array.Count; i++)
            {
                total += 10;
                if (randomProbability <= total)
                {
                    value = array[i];
                    break;
                }
            }
        }
    }
}
